/*
 * Drives Lua scripts through the robot API on a hosting session and reads back what each script
 * raises as an error. The tests cover the query functions against the training dummy, movement and
 * turning commands, and which dangerous globals are left reachable.
 */
using System;
using System.Globalization;
using TestSimulation;
using Xunit;

namespace Tests
{
    public class LuaApiTests : GameTest
    {
        [Fact]
        public void QueriesReportTheRobotItsTargetAndItsState()
        {
            // Drives from its corner toward the dummy at the centre until it sees it.
            Simulation host = Start(Open("Seeker", false), @"
function Run(dt)
    if not IsNextObstacleEnemy() then MoveForward() TurnLeft() StopTurning() return end
    error(string.format('api %s %.0f %.0f %.2f %.0f %s %s %s %d %d %d %s %.1f', EnemyName(), XPositionEnemy(), YPositionEnemy(),
        math.abs(RotationEnemy()), HP(), tostring(IsNextObstacleWall()), tostring(IsMovingForward()), tostring(IsTurning() == 0),
        EnemiesAliveNbr(), MaxDistanceView(), GetEnemyShooterNb(), tostring(IsShootingOnMe()),
        math.abs(DistanceToNextObstacle() + 1 - math.sqrt(XPosition() ^ 2 + YPosition() ^ 2))))
end", true);
            // Ten seconds covers the start-up wait plus the drive toward the centre.
            Steps(10 * Fps, host);

            // The last value is 0.0, so DistanceToNextObstacle is about 1 less than the robot's
            // distance from the centre, where the dummy stands.
            Assert.Equal("NanoTraining 0 0 3.14 100 false true true 1 40 0 false 0.0", Reported("api"));
        }

        [Fact]
        public void MoveAndTurnIntentsDriveTheRobotTheWayAsked()
        {
            Simulation host = Start(Open("Driver", false), @"
local t, x0, y0, r0, r1 = 0
function Run(dt)
    t = t + dt
    if t < 1 then
        MoveForward() x0 = x0 or XPosition() y0 = y0 or YPosition() r0 = Rotation()
    elseif t < 2 then
        StopMoving() TurnLeft() r1 = Rotation()
    elseif t < 3 then
        TurnRight()
    else
        local d = DistanceToNextObstacle()
        error(string.format('drive %.1f %.1f %s %s %s %s %s', XPosition() - x0, YPosition() - y0, tostring(r1 - r0 > 0.3),
            tostring(Rotation() - r1 < -0.3), tostring(IsTurningRight()), tostring(IsMovingForward() or IsMovingBackward()),
            tostring(IsNextObstacleWall() == (d > 0))))
    end
end", false);
            // The script measures t from its own first Run, so it reports after three seconds of
            // script time, well inside these 11 seconds.
            Steps(11 * Fps, host);

            string[] report = Reported("drive").Split(' ');
            // It faced the centre, so it went up both X and Y.
            Assert.True(float.Parse(report[0], CultureInfo.InvariantCulture) > 2 && float.Parse(report[1], CultureInfo.InvariantCulture) > 2, "did not drive toward the centre: " + report[0] + " " + report[1]);
            // Turning left raised the rotation by more than 0.3 and turning right lowered it. The
            // robot is still turning right but neither moving forward nor backward.
            // IsNextObstacleWall is true exactly when the distance is positive.
            Assert.Equal(new[] { "true", "true", "true", "false", "true" }, report[2..]);
        }

        [Fact]
        public void ScriptReachesNoClrFilesOsModulesOrCodeLoading()
        {
            Simulation host = Start(Open("Sandboxed", false), @"
local names = { 'luanet', 'import', 'import_type', 'load_assembly', 'make_object', 'CLRPackage', 'os', 'io', 'debug',
    'package', 'require', 'module', 'dofile', 'loadfile', 'loadlib', 'load', 'loadstring' }
function Run(dt)
    local open = {}
    for _, name in ipairs(names) do
        if _G[name] ~= nil then open[#open + 1] = name end
    end
    error('reachable:[' .. table.concat(open, ',') .. ']')
end", false);
            // Eight seconds passes the wait before scripts start, so Run has reported.
            Steps(8 * Fps, host);

            // The brackets are empty, so none of the listed names is a global the script can see.
            Assert.Equal("[]", Reported("reachable:"));
        }
    }
}
