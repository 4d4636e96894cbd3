-- Drives round the arena, turning left before walls, and prints where it is once a second.
local elapsed = 0

function Run(dt)
    elapsed = elapsed + dt
    local distance = DistanceToNextObstacle()
    if distance ~= -1 and distance < 8 then
        TurnLeft()
    else
        StopTurning()
    end
    MoveForward()
    if elapsed >= 1 then
        elapsed = 0
        print(string.format("x=%.1f y=%.1f rotation=%.2f HP=%.0f", XPosition(), YPosition(), Rotation(), HP()))
    end
end
