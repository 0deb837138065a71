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
        /// <summary>
        /// One root folder per test run, holding every data folder and the server's store.
        /// </summary>
        static readonly string root = Path.Combine(Path.GetTempPath(), "melberel-tests-" + Guid.NewGuid().ToString("N"));
        static ServerApp server;

        /// <summary>The in-process server stand-in (null before the first Start), to check what it stored.</summary>
        public static ServerApp Server { get { return server; } }

        /// <summary>A new game start (fresh data folder unless one is given), after the server stand-in is up.</summary>
        public static PlayerHost Start(string dataDir = null)
        {
            if (server == null)
            {
                // Port 0 picks a free loopback port, which is released so the server can bind it.
                var listener = new TcpListener(IPAddress.Loopback, 0);
                listener.Start();
                int port = ((IPEndPoint)listener.LocalEndpoint).Port;
                listener.Stop();
                string url = "http://127.0.0.1:" + port;
                // The game reads the server's address from this variable, and the per-test
                // overrides in AccountTests restore it afterwards.
                Environment.SetEnvironmentVariable("MELBEREL_SERVER", url);
                server = ServerApp.Start(url, Path.Combine(root, "server"));
            }
            // Each start points the game at its data folder, so state carries over only when a
            // folder is passed again.
            Environment.SetEnvironmentVariable("MELBEREL_DATA", dataDir ?? NewDataDir());
            // A new start in the same process: ScreenBase keeps the old page's help dialog (a new process would not).
            typeof(ScreenBase).GetField("dialogUsageHelp", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            return PlayerHost.Start();
        }

        static string songTemplate;

        /// <summary>A new start on the root menu whose data holds server song 1001 downloaded (so selected) through the
        /// game's own flow and the daily bonus taken (300 notes): downloaded once into a template folder, copied per start.</summary>
        public static PlayerHost StartWithDownloadedSong(out string dataDir)
        {
            // Built once per process. Later starts copy the folder instead of downloading again.
            if (songTemplate == null)
            {
                string t = NewDataDir();
                PlayerHost first = Start(t);
                first.Run("click #AlertDlgButton0", "wait 0.2", "click #ToDownloadedSongs", "wait 0.3", "click #UsageHelpDlg",
                    "click #DownloadedSongsToDownload");
                WaitFor(first, "rowid=1001");
                first.Command("click rowid=1001");
                // WaitFor gives up after 80 × 0.1 s = 8 s.
                if (!WaitFor(first, "== screen DownloadedSongs", "rowid=1001"))
                    throw new InvalidOperationException("song 1001 was not downloaded");
                first.Run("back", "wait 0.3");
                songTemplate = t;
            }
            dataDir = NewDataDir();
            // The relative paths keep the template's subfolders. The target folder is new, so
            // File.Copy never meets an existing file.
            foreach (string f in Directory.GetFiles(songTemplate, "*", SearchOption.AllDirectories))
            {
                string to = Path.Combine(dataDir, Path.GetRelativePath(songTemplate, f));
                Directory.CreateDirectory(Path.GetDirectoryName(to));
                File.Copy(f, to);
            }
            return Start(dataDir);
        }

        public static PlayerHost StartWithDownloadedSong()
        {
            string dataDir;
            return StartWithDownloadedSong(out dataDir);
        }

        static bool WaitFor(PlayerHost p, params string[] texts)
        {
            for (int i = 0; i < 80; i++)
            {
                string s = p.Screen();
                if (Array.TrueForAll(texts, s.Contains)) return true;
                p.Wait(0.1);
            }
            return false;
        }

        public static string NewDataDir()
        {
            return Path.Combine(root, Guid.NewGuid().ToString("N"));
        }

        public static string V(string key) { return PowerUI.UI.Variables[key]; }

        /// <summary>A new start with the daily bonus alert closed.</summary>
        public static PlayerHost StartAtRoot(string dataDir = null)
        {
            PlayerHost p = Start(dataDir);
            // The alert appears only when there is a bonus to take, so it is closed only if shown.
            if (p.Screen().Contains("#AlertDlgButton0")) p.Run("click #AlertDlgButton0", "wait 0.2");
            return p;
        }

        /// <summary>Root → a mode → its song list, titled "Select a song to play" → taps the song's row; returns the list.</summary>
        public static string PickSong(PlayerHost p, string mode, string row = "rowid=1001")
        {
            p.Command("click #" + mode);
            string list = Until(p, s => s.Contains("== screen DownloadedSongs") && s.Contains(row), 3);
            Assert.Contains(V("SelectSongToPlay"), list);
            p.Command("click " + row);
            return list;
        }

        /// <summary>Root → a mode → a song in its list: waits for the song's screen with the help dialog, closes the help.</summary>
        public static string Open(PlayerHost p, string mode, string page = "Piano", string row = "rowid=1001")
        {
            PickSong(p, mode, row);
            return Opened(p, page);
        }

        public static string Opened(PlayerHost p, string page)
        {
            Assert.Contains("#UsageHelpDlg", Until(p, s => s.Contains("== screen " + page + " ==") && s.Contains("#UsageHelpDlg")));
            return p.Run("click #UsageHelpDlg", "wait 0.2");
        }

        /// <summary>A game ended or quit: back from its song list to the root menu; returns the root's screen.</summary>
        public static string ListToRoot(PlayerHost p)
        {
            Assert.Contains("== screen DownloadedSongs", Until(p, s => s.Contains("== screen DownloadedSongs") && !s.Contains("AlertDlg"), 5));
            p.Command("back");
            // StartsWith requires the root to be the screen itself, not a dialog over it.
            return Until(p, s => s.StartsWith("== screen RootMenu") && !s.Contains("AlertDlg"), 3);
        }

        /// <summary>Runs frames until the screen passes the check (at most `seconds`); returns it.</summary>
        public static string Until(PlayerHost p, Func<string, bool> ok, double seconds = 15)
        {
            string s = p.Screen();
            // seconds × 10 polls of 0.1 s, 150 by default. The last screen is returned even if the
            // check never passed, so callers assert on it.
            for (int i = 0; i < seconds * 10 && !ok(s); i++) { p.Wait(0.1); s = p.Screen(); }
            return s;
        }

        /// <summary>What the run prints to the console (e.g. the stand-ins' OpenURL and share lines).</summary>
        public static string Printed(Action run)
        {
            TextWriter old = Console.Out;
            StringWriter w = new StringWriter();
            Console.SetOut(w);
            // The console is restored even if the run throws, so later output is not lost in the
            // writer.
            try { run(); } finally { Console.SetOut(old); }
            return w.ToString();
        }

        /// <summary>Runs a list of Player lines and returns the last screen.</summary>
        public static string Run(this PlayerHost player, params string[] lines)
        {
            foreach (string line in lines) player.Command(line);
            return player.Screen();
        }
    }
}
