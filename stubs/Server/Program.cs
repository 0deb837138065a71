// Stand-in for the game's server (MelbeRel's web server): answers the game's requests on MELBEREL_SERVER
// (default http://127.0.0.1:5080) and keeps its data in files under MELBEREL_SERVER_DATA (default $HOME/.melberel-server).
using System;
using System.IO;
using System.Threading;

namespace MelbeRel.Server
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string url = Environment.GetEnvironmentVariable("MELBEREL_SERVER");
            if (string.IsNullOrWhiteSpace(url)) url = ServerApp.DefaultUrl;
            string data = Environment.GetEnvironmentVariable("MELBEREL_SERVER_DATA");
            if (string.IsNullOrWhiteSpace(data))
                data = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".melberel-server");

            ManualResetEvent stop = new ManualResetEvent(false);
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
            AppDomain.CurrentDomain.ProcessExit += (s, e) => stop.Set();
            using (ServerApp.Start(url, data))
            {
                Console.WriteLine("MelbeRel server stand-in listening on {0}, data in {1} (Ctrl+C stops it).", url, data);
                stop.WaitOne();
            }
            return 0;
        }
    }
}
