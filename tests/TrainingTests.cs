/*
 * Checks training mode, which adds a dummy robot at the arena centre that can be shot, exploded
 * and removed, and turned from the keyboard. The first two tests step a simulation in process and
 * probe it with rays. The third runs the game as a separate process under script(1), so keys
 * written to its input reach a terminal. It then reads the dummy's rotation back from printed
 * lines.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using SimplySim.Dynamics;
using SimplySim.Xna.Engine.Scene;
using TestSimulation;
using Xunit;

namespace Tests
{
    public class TrainingTests : GameTest
    {
        [Fact]
        public void TrainingAddsTheDummyAtTheCentre()
        {
            Simulation host = Start(Open("Trainee", false), "", true);
            Steps(2, host);

            // The host's own robot is at its corner; the one at the centre is the dummy.
            RayHit hit = Ray(host, -10, 0, 1, 0);
            // The ray starts at x = −10 and stops after 9, at x = −1, one unit short of the
            // centre.
            Assert.Equal(9f, hit.Distance, 3);
            Assert.EndsWith(".Body", hit.Actor.Name);
            string dummy = hit.Actor.Name.Split('.')[0];
            // Assert.Single returns the trainee's only robot, which must differ from the robot
            // that was hit.
            Assert.NotEqual(Assert.Single(RobotsOf("Trainee")), dummy);
            Assert.NotNull(RobotNode(host, dummy));
        }

        [Fact]
        public void BeamKillsTheDummyWhichExplodesAndLeavesTheSceneAndTheWorld()
        {
            Simulation host = Start(Open("Shooter", false), @"
function Run(dt)
    if EnemyName() == 'NanoTraining' then StopMoving() StartShooting() else MoveForward() end
end", true);
            Steps(2, host);
            string dummy = Ray(host, -5, -5, 1, 1).Actor.Name.Split('.')[0];

            Assert.True(StepsUntil(() => Output.Contains(" est mort !"), 20 * Fps, host), Output);
            Assert.Contains(dummy + " est mort !", Output);
            Steps(1, host);
            SceneNode body = Body(RobotNode(host, dummy));
            // The dead dummy's body holds three entities one step after the kill message.
            Assert.Equal(3, body.Entities.Count);

            Steps(Fps + 2, host);
            Assert.Null(RobotNode(host, dummy));
            // The same diagonal ray now reaches a VerticalPlane, so the body has left the physics
            // world as well as the scene.
            Assert.StartsWith("VerticalPlane", Ray(host, -5, -5, 1, 1).Actor.Name);
            // Exactly one death message is printed.
            Assert.Single(Output.Split(" est mort !")[1..]);
        }

        [Fact]
        public void KeysTypedInTheHostTerminalTurnTheDummy()
        {
            // The program runs in a terminal of its own, made by script(1); its robot drives up
            // to the dummy and prints the dummy's rotation.
            string path = ScriptFile(@"
local t = 0
function Run(dt)
    if not IsNextObstacleEnemy() then MoveForward() return end
    StopMoving()
    t = t + dt
    if t > 0.2 then t = 0 print(string.format('dummy %.3f', RotationEnemy())) end
end");
            // The script flags are -q for quiet, -f to flush, -e to return the child's exit code
            // and -c for the command; /dev/null discards the typescript.
            ProcessStartInfo start = new ProcessStartInfo("script", "-qfec \"dotnet TestSimulation.dll " + path + " training\" /dev/null");
            start.WorkingDirectory = AppContext.BaseDirectory;
            start.RedirectStandardInput = true;
            start.RedirectStandardOutput = true;
            List<double> rotations = new List<double>();
            using (Process game = Process.Start(start))
            {
                game.OutputDataReceived += (sender, e) =>
                {
                    // The handler runs on another thread, so every access to rotations takes the
                    // same lock that Last takes.
                    if (e.Data != null && e.Data.StartsWith("dummy "))
                        lock (rotations)
                            rotations.Add(double.Parse(e.Data.Substring(6), CultureInfo.InvariantCulture));
                };
                game.BeginOutputReadLine();
                // Waits up to 300 × 100 ms, that is 30 s, for the first rotation report.
                for (int i = 0; i < 300 && rotations.Count == 0; i++)
                    Thread.Sleep(100);
                Thread.Sleep(500);
                double before = Last(rotations);

                // K held for two seconds turns it left, that is up.
                for (int i = 0; i < 20; i++)
                {
                    game.StandardInput.Write('k');
                    game.StandardInput.Flush();
                    Thread.Sleep(100);
                }
                // 600 ms leaves time for at least two more reports at 0.2 s intervals.
                Thread.Sleep(600);
                double turned = Last(rotations) - before;
                game.Kill(true);
                // Atan2(sin, cos) wraps the difference into [−π, π], so a raw 6.0 counts as about
                // −0.28 and fails.
                Assert.InRange(Math.Atan2(Math.Sin(turned), Math.Cos(turned)), 0.8, 3.0);
            }
        }

        /// <summary>
        /// Fails the test when no reading has arrived; otherwise returns the newest reading under
        /// the list's lock.
        /// </summary>
        private static double Last(List<double> values)
        {
            lock (values)
            {
                Assert.NotEmpty(values);
                return values[values.Count - 1];
            }
        }
    }
}
