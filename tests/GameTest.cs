/*
 * Base for the game tests. Each test's Console output goes into a buffer, and SYSTEMLINK_PORT is
 * set to a free loopback port before any session opens. Sessions are opened through
 * Program.OpenSession under a chosen gamertag. Simulations are started from Lua text written to a
 * temp file and stepped frame by frame, and results are read back from the printed text with
 * regexes. Dispose restores the console and disposes every session opened. Parallel test runs are
 * disabled because the console, current directory and environment variables are shared by the
 * whole process.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.Xna.Framework.Net;
using SimplySim.Dynamics;
using SimplySim.Xna.Engine.Scene;
using TestSimulation;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Runs the game as Program joins it, on a port of the test's own, and reads what it prints.
    /// </summary>
    public abstract class GameTest : IDisposable
    {
        public const int Fps = 60;

        private TextWriter _console = Console.Out;
        private StringWriter _output = new StringWriter();
        private List<NetworkSession> _sessions = new List<NetworkSession>();

        protected GameTest()
        {
            // Wrapped with TextWriter.Synchronized so that writes from several threads don't
            // interleave inside the StringWriter.
            Console.SetOut(TextWriter.Synchronized(_output));
            // Relative script paths, such as the missing file in HostTests, resolve against the
            // test output folder.
            Environment.CurrentDirectory = AppContext.BaseDirectory;
            // Port 0 lets the system choose a free port. The listener is stopped at once so the
            // hosted session can bind that port, and every session in this test then reads it from
            // SYSTEMLINK_PORT.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Environment.SetEnvironmentVariable("SYSTEMLINK_PORT", ((IPEndPoint)listener.LocalEndpoint).Port.ToString());
            listener.Stop();
        }

        protected string Output
        {
            get { return _output.ToString(); }
        }

        protected NetworkSession Open(string gamertag, bool join)
        {
            // The gamertag is read when the session is created or joined, so it must be set before
            // OpenSession. It is also the prefix that RobotsOf searches for.
            Environment.SetEnvironmentVariable("GAMERTAG", gamertag);
            NetworkSession session = Program.OpenSession(join);
            _sessions.Add(session);
            return session;
        }

        protected static string ScriptFile(string script)
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, script);
            return path;
        }

        protected static Simulation Start(NetworkSession session, string script, bool training)
        {
            Simulation simulation = new Simulation(session, ScriptFile(script), training);
            simulation.CreateScene();
            return simulation;
        }

        /// <summary>
        /// Steps each simulation in turn, giving the network a moment between frames.
        /// </summary>
        protected static void Steps(int count, params Simulation[] simulations)
        {
            for (int i = 0; i < count; i++)
            {
                foreach (Simulation simulation in simulations)
                    simulation.Step();
                // A single simulation runs without pauses. With several, the sleep gives the
                // session threads time to pass packets along between frames.
                if (simulations.Length > 1)
                    Thread.Sleep(1);
            }
        }

        /// <summary>
        /// Steps until done, waiting a moment between frames; false if it never was.
        /// </summary>
        protected static bool StepsUntil(Func<bool> done, int maxCount, params Simulation[] simulations)
        {
            // done is checked before each step. If it is already true, or maxCount is 0, nothing
            // is stepped.
            for (int i = 0; i < maxCount && !done(); i++)
            {
                Steps(1, simulations);
                Thread.Sleep(1);
            }
            return done();
        }

        /// <summary>
        /// The robot names printed as "gamertag : name", in the order they were printed.
        /// </summary>
        protected List<string> RobotsOf(string gamertag)
        {
            List<string> names = new List<string>();
            // For example, "Hoster : NanoBot3" yields "NanoBot3"; \w+ stops at the first character
            // that is not a letter, digit or underscore.
            foreach (Match match in Regex.Matches(Output, Regex.Escape(gamertag) + " : (\\w+)"))
                names.Add(match.Groups[1].Value);
            return names;
        }

        protected static SceneNode RobotNode(Simulation simulation, string name)
        {
            return simulation.SceneManagers[0].RootNode.GetChild(name);
        }

        protected static SceneNode Body(SceneNode robot)
        {
            return robot.Children[0].Children[0];
        }

        protected static RayHit Ray(Simulation simulation, float x, float z, float dx, float dz)
        {
            RayDesc ray = new RayDesc();
            ray.Origin = new SimplySim.Maths.Vector3(x, 1, z);
            ray.Direction = new SimplySim.Maths.Vector3(dx, 0, dz);
            return simulation.Worlds[0].Base.RayCastClosest(ray);
        }

        /// <summary>
        /// The message of the script error that the script raised, as the game printed it.
        /// </summary>
        protected string Reported(string tag)
        {
            // Only the first match counts. For example, "run -30 -30" reported for the tag "run"
            // gives "-30 -30".
            Match match = Regex.Match(Output, Regex.Escape(tag) + "([^\n]*)");
            Assert.True(match.Success, "Nothing reported \"" + tag + "\" in:\n" + Output);
            return match.Groups[1].Value.Trim();
        }

        public void Dispose()
        {
            // The console is restored before the sessions close, so later tests print to the real
            // output.
            Console.SetOut(_console);
            foreach (NetworkSession session in _sessions)
                session.Dispose();
        }
    }
}
