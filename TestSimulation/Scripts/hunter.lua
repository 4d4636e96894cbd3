-- Roams the arena, turning away from walls, and fires the tractor beam at any enemy in view,
-- closing in on it.
function Run(dt)
    if IsNextObstacleEnemy() then
        StopTurning()
        StartShooting()
        if DistanceToNextObstacle() > 10 then
            MoveForward()
        else
            StopMoving()
        end
    else
        StopShooting()
        MoveForward()
        local distance = DistanceToNextObstacle()
        if distance ~= -1 and distance < 10 then
            TurnRight()
        else
            StopTurning()
        end
    end
end
