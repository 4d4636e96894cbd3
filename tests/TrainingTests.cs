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
            Assert.Equal(9f, hit.Distance, 3);
            Assert.EndsWith(".Body", hit.Actor.Name);
            string dummy = hit.Actor.Name.Split('.')[0];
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
            Assert.Equal(3, body.Entities.Count);

            Steps(Fps + 2, host);
            Assert.Null(RobotNode(host, dummy));
            Assert.StartsWith("VerticalPlane", Ray(host, -5, -5, 1, 1).Actor.Name);
            Assert.Single(Output.Split(" est mort !")[1..]);
        }
    }
}
