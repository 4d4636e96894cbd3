/*
 * Reads the command line, opens an XNA System Link network session and runs a Simulation with that
 * session, the script path and the training flag. Hosting creates a session for one local gamer
 * and up to MaxGamers in all. Joining takes the first session Find returns. If the session cannot
 * be opened, including when no hosted game is found, the error message is printed and no
 * simulation starts.
 */
using System;
using Microsoft.Xna.Framework.Net;

namespace TestSimulation
{
    public static class Program
    {
        public const int MaxGamers = 4;

        /// <summary>
        /// TestSimulation &lt;script.lua&gt; [join] [training]
        /// </summary>
        public static void Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.WriteLine("Usage: TestSimulation <script.lua> [join] [training]");
                Console.WriteLine("  Hosts a System Link game, or joins the hosted one with 'join'; 'training' adds the dummy.");
                return;
            }
            // The search starts at index 1, so the script path in args[0] is never read as a flag,
            // and the two flags may come in either order.
            bool join = Array.IndexOf(args, "join", 1) > 0;
            bool training = Array.IndexOf(args, "training", 1) > 0;

            NetworkSession session;
            try
            {
                session = OpenSession(join);
            }
            catch (Exception error)
            {
                Console.WriteLine(error.Message);
                return;
            }
            new Simulation(session, args[0], training).Run();
        }

        /// <summary>
        /// Hosts a session for four players, or joins the one that is hosted.
        /// </summary>
        public static NetworkSession OpenSession(bool join)
        {
            if (!join)
                return NetworkSession.Create(NetworkSessionType.SystemLink, 1, MaxGamers);

            AvailableNetworkSessionCollection sessions = NetworkSession.Find(NetworkSessionType.SystemLink, 1);
            if (sessions.Count == 0)
                throw new NetworkSessionJoinException("No hosted game was found.");
            return NetworkSession.Join(sessions[0]);
        }
    }
}
