-- Turns until an enemy is in view, then closes in on it and fires the tractor beam.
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
        StopMoving()
        TurnRight()
    end
end
