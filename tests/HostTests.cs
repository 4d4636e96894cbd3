/*
 * Tests a hosting session on its own. The scene is checked for the robot, light, camera and four
 * walls. Scripts must start only after about seven seconds of frames, the light must track the day
 * time, and a missing script file must be printed while its robot stays in its corner.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using SimplySim.Dynamics;
using SimplySim.Xna.Engine.Lights;
using SimplySim.Xna.Engine.Scene;
using TestSimulation;
using Xunit;

namespace Tests
{
    public class HostTests : GameTest
    {
        [Fact]
        public void HostBuildsTheArenaSpawnsItsRobotAndRunsScriptsAfterTheWait()
        {
            // The script fails on its first Run and reports its position, so the printed error
            // shows when scripts begin.
            Simulation host = Start(Open("Hoster", false), "function Run(dt) error(string.format('run %.0f %.0f', XPosition(), YPosition())) end", false);
            Steps(2, host);

            string robot = Assert.Single(RobotsOf("Hoster"));
            Assert.StartsWith("NanoBot", robot);
            Assert.NotNull(RobotNode(host, robot));
            SceneNode root = host.SceneManagers[0].RootNode;
            Assert.NotNull(root.GetChild("Light").GetEntity("DirectionalLight"));
            Assert.NotNull(root.GetChild("Camera").GetEntity("Main Camera"));
            // Rays from the centre at height 1 along +X, -X, +Z and -Z each hit a different wall.
            // The -Z wall is 40 units away.
            Assert.Equal("VerticalPlane1", Ray(host, 0, 0, 1, 0).Actor.Name);
            Assert.Equal("VerticalPlane2", Ray(host, 0, 0, -1, 0).Actor.Name);
            Assert.Equal("VerticalPlane3", Ray(host, 0, 0, 0, 1).Actor.Name);
            Assert.Equal(40f, Ray(host, 0, 0, 0, -1).Distance, 3);
            Assert.Equal("VerticalPlane4", Ray(host, 0, 0, 0, -1).Actor.Name);

            // Two steps plus 7 * 60 - 10 = 410 makes 412 frames, still under 420 (seven seconds at
            // Fps), so Run must not have been called yet.
            Steps(7 * Fps - 10, host);
            Assert.DoesNotContain("run", Output);
            // Twenty more frames make 432, past 420, so the script has run by now.
            Steps(20, host);
            Assert.Equal("-30 -30", Reported("run"));
        }

        [Fact]
        public void LightIntensityFollowsTheDayTimeEachStep()
        {
            Simulation host = Start(Open("Daylight", false), "", false);
            SceneManager scene = host.SceneManagers[0];
            DirectionalLight light = (DirectionalLight)scene.RootNode.GetChild("Light").GetEntity("DirectionalLight");

            Steps(1, host);
            Assert.Equal(new Color(0f, 0f, 0f), light.Color);

            Steps(20 * Fps, host);
            // For example, DayTime 0.75 gives (0.25 * 2)^2 = 0.25. The formula is 0 only at
            // DayTime 0.5, which matches the black seen after one step.
            float intensity = (float)Math.Pow((scene.DayTime - 0.5f) * 2.0, 2.0);
            Assert.True(intensity > 0.1f);
            Assert.Equal(new Color(intensity, intensity, intensity), light.Color);
        }

        [Fact]
        public void UnreadableScriptPrintsTheErrorAndItsRobotIdles()
        {
            Simulation host = new Simulation(Open("Idler", false), "no-such-script.lua", false);
            host.CreateScene();
            // CreateScene does not throw for the missing file; the exception name is printed
            // instead.
            Assert.Contains("FileNotFoundException", Output);

            Steps(9 * Fps, host);
            SceneNode body = Body(RobotNode(host, Assert.Single(RobotsOf("Idler"))));
            // After 540 frames, past the seven-second wait, the body is still at the -30, -30
            // start corner because it has no script.
            Assert.Equal(-30f, body.WorldTranslation.X, 3);
            Assert.Equal(-30f, body.WorldTranslation.Z, 3);
        }
    }
}
