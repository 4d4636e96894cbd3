/*
 * Runs several game instances on networked sessions in one test process, stepping their
 * simulations together. The tests check four things: a client that joins late mirrors the host's
 * scene; damage falls off with distance; a client that leaves disappears from the host; and a
 * session refuses a fifth player.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Net;
using SimplySim.Xna.Engine.Scene;
using TestSimulation;
using Xunit;

namespace Tests
{
    public class NetworkTests : GameTest
    {
        [Fact]
        public void LateClientScriptRunsOnTheHostAndTheClientMirrorsTheHost()
        {
            // The host waits two seconds after an enemy appears, then drives at it and fires.
            Simulation host = Start(Open("Captain", false), @"
local seen = 0
function Run(dt)
    if EnemiesAliveNbr() > 0 then seen = seen + dt end
    if seen > 2 then MoveForward() StartShooting() end
end", false);
            Steps(8 * Fps, host);

            // Joins after the host's wait, and sends its script a few host frames later; the
            // script fires its beam once, then reports the first hit it takes, once.
            NetworkSession guestSession = Open("Visitor", true);
            Steps(5, host);
            Simulation guest = Start(guestSession, @"
local fired = false
function Run(dt)
    if not fired then StartShooting() StopShooting() fired = true end
    if HP() < 100 then
        error(string.format('hit %.2f %d %s %.2f', HP(), GetEnemyShooterNb(), tostring(IsShootingOnMe()), GetEnemyShootingAngle(0)))
    end
end", false);
            Steps(10, host, guest);
            // Each player name is expected to own two robots; captains[1] is the host robot that
            // the guest's copy is read from.
            List<string> captains = RobotsOf("Captain");
            List<string> visitors = RobotsOf("Visitor");
            Assert.Equal(2, captains.Count);
            Assert.Equal(2, visitors.Count);
            SceneNode captainCopy = Body(RobotNode(guest, captains[1]));

            bool beamShown = false;
            StepsUntil(() =>
            {
                // The |= latches true if the tractor beam was visible on any polled step, because
                // the beam may show only briefly.
                beamShown |= captainCopy.Children.Exists(n => n.GetEntity("tractorRay") != null && n.GetEntity("tractorRay").IsVisible);
                return Output.Contains("est mort");
            }, 20 * Fps, host, guest);
            Assert.Contains(visitors[0] + " est mort !", Output);
            // Its own beam's particle timer does not stop the explosion.
            Steps(1, host, guest);
            // One step after the death, the dead robot's body on the host holds three entities, as
            // in the training test.
            Assert.Equal(3, Body(RobotNode(host, visitors[0])).Entities.Count);

            // Damage falls with distance: the first hit came from 60 * sqrt(2) - 1 away.
            double expectedHp = 100 - (1.0 / Fps / 0.017) * (1 - (60 * Math.Sqrt(2) - 1) / Math.Sqrt(2 * 80 * 80));
            // The expected text follows the guest's format: HP to two decimals, one shooter, being
            // shot at, and an angle of −2.36, about −3π/4, which is a diagonal bearing.
            Assert.Equal(expectedHp.ToString("0.00") + " 1 true -2.36", Reported("hit"));
            // Exactly one "hit " appears in the output, so the report was made once.
            Assert.Single(Output.Split("hit ")[1..]);
            Assert.True(beamShown);
            // The copy moved on the guest, so its position follows the host's updates.
            Assert.True(captainCopy.WorldTranslation.X > -25, "the client's copy did not follow the host");

            // The dead visitor robot vanishes from the guest within three seconds, while the host
            // robot copy remains.
            Assert.True(StepsUntil(() => RobotNode(guest, visitors[1]) == null, 3 * Fps, host, guest));
            Assert.NotNull(RobotNode(guest, captains[1]));
        }

        [Fact]
        public void LeavingClientIsRemovedAndClientsOutliveTheHost()
        {
            NetworkSession hostSession = Open("Keeper", false);
            Simulation host = Start(hostSession, "", false);
            NetworkSession leaverSession = Open("Leaver", true);
            Simulation leaver = Start(leaverSession, "", false);
            Steps(10, host, leaver);
            string leaverRobot = RobotsOf("Leaver")[0];
            Assert.NotNull(RobotNode(host, leaverRobot));

            // Disposing the client's session is the only signal given; the host must notice it
            // while it keeps stepping.
            leaverSession.Dispose();
            Assert.True(StepsUntil(() => RobotNode(host, leaverRobot) == null, 3 * Fps, host));

            Simulation stayer = Start(Open("Stayer", true), "", false);
            Steps(10, host, stayer);
            hostSession.Dispose();
            // Only the stayer is stepped after the host's session is disposed, and it must log
            // HostEndedSession within three seconds.
            Assert.True(StepsUntil(() => Output.Contains("HostEndedSession"), 3 * Fps, stayer));
            // More steps after the host is gone show the client keeps running without throwing.
            Steps(10, stayer);
        }

        [Fact]
        public void SessionHoldsFourPlayersAtMost()
        {
            Open("First", false);
            for (int i = 0; i < 3; i++)
                Open("Player" + i, true);

            // The host and three clients fill the session, so the fifth join throws.
            Assert.Throws<NetworkSessionJoinException>(() => Open("Fifth", true));
        }
    }
}
