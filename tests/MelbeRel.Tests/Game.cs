// Test helper: each test plays the game as the Player starts it, with its own data folder,
// and with the server stand-in running in this process on a free loopback port.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using MelbeRel.Server;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MelbeRel.Tests
{
    public static class Game
    {
        static readonly string root = Path.Combine(Path.GetTempPath(), "melberel-tests-" + Guid.NewGuid().ToString("N"));
        static ServerApp server;

        /// <summary>The in-process server stand-in (null before the first Start), to check what it stored.</summary>
        public static ServerApp Server { get { return server; } }

        /// <summary>A new game start (fresh data folder unless one is given), after the server stand-in is up.</summary>
        public static PlayerHost Start(string dataDir = null)
        {
            if (server == null)
            {
                var listener = new TcpListener(IPAddress.Loopback, 0);
                listener.Start();
                int port = ((IPEndPoint)listener.LocalEndpoint).Port;
                listener.Stop();
                string url = "http://127.0.0.1:" + port;
                Environment.SetEnvironmentVariable("MELBEREL_SERVER", url);
                server = ServerApp.Start(url, Path.Combine(root, "server"));
            }
            Environment.SetEnvironmentVariable("MELBEREL_DATA", dataDir ?? NewDataDir());
            // A new start in the same process: ScreenBase keeps the old page's help dialog (a new process would not).
            typeof(ScreenBase).GetField("dialogUsageHelp", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            return PlayerHost.Start();
        }

        public static string NewDataDir()
        {
            return Path.Combine(root, Guid.NewGuid().ToString("N"));
        }

        /// <summary>Runs a list of Player lines and returns the last screen.</summary>
        public static string Run(this PlayerHost player, params string[] lines)
        {
            foreach (string line in lines) player.Command(line);
            return player.Screen();
        }
    }
}
