// Stand-in for Unity's runtime services: Time (a real Stopwatch), Input (keys given by EngineHost.KeyUp),
// Debug (to stderr), Application (desktop Linux player; data folder from env MELBEREL_DATA), Screen (fixed 720x1280),
// SystemInfo, QualitySettings, Resources, AsyncOperation, and the asset types Font and GUISkin (plain objects).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.NetworkInformation;

namespace UnityEngine
{
    public static class Time
    {
        private static Stopwatch clock = Stopwatch.StartNew();
        private static double lastFrame;

        public static float realtimeSinceStartup { get { return (float)clock.Elapsed.TotalSeconds; } }
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }

        internal static void Restart()
        {
            clock = Stopwatch.StartNew();
            lastFrame = 0;
            time = deltaTime = unscaledDeltaTime = 0f;
            timeScale = 1f;
            frameCount = 0;
        }

        internal static void NextFrame()
        {
            double now = clock.Elapsed.TotalSeconds;
            unscaledDeltaTime = (float)(now - lastFrame);
            lastFrame = now;
            // deltaTime here is the whole wall-clock gap since the last NextFrame times timeScale,
            // with no upper bound; Unity caps Time.deltaTime at Time.maximumDeltaTime, so a long
            // stall gives a larger step in this stub than in Unity.
            deltaTime = unscaledDeltaTime * timeScale;
            time += deltaTime;
            frameCount++;
        }
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276, Home = 278, Menu = 319
    }

    public static class Input
    {
        private static readonly HashSet<KeyCode> pending = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> thisFrame = new HashSet<KeyCode>();

        public static bool GetKeyUp(KeyCode key) { return thisFrame.Contains(key); }

        internal static void Press(KeyCode key) { lock (pending) pending.Add(key); }
        internal static void BeginFrame()
        {
            lock (pending)
            {
                thisFrame.UnionWith(pending);
                pending.Clear();
            }
        }
        internal static void EndFrame() { thisFrame.Clear(); }
        internal static void Clear()
        {
            lock (pending) pending.Clear();
            thisFrame.Clear();
        }
    }

    public static class Debug
    {
        public static void Log(object message) { Console.Error.WriteLine(message); }
        public static void LogWarning(object message) { Console.Error.WriteLine("Warning: " + message); }
        public static void LogError(object message) { Console.Error.WriteLine("Error: " + message); }
    }

    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsWebPlayer = 5, WindowsEditor = 7, IPhonePlayer = 8,
        Android = 11, LinuxPlayer = 13, LinuxEditor = 16
    }

    public enum NetworkReachability { NotReachable = 0, ReachableViaCarrierDataNetwork = 1, ReachableViaLocalAreaNetwork = 2 }

    public static class Application
    {
        /// <summary>The desktop Linux player; a test may set another platform (the game and the Player never do).</summary>
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;
        public static int targetFrameRate { get; set; } = -1;

        public static string persistentDataPath
        {
            get
            {
                string dir = Environment.GetEnvironmentVariable("MELBEREL_DATA");
                if (string.IsNullOrEmpty(dir))
                    dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".melberel");
                Directory.CreateDirectory(dir);
                return dir;
            }
        }

        /// <summary>A network interface other than loopback that is up counts as the local network.</summary>
        public static NetworkReachability internetReachability
        {
            get
            {
                try
                {
                    foreach (NetworkInterface n in NetworkInterface.GetAllNetworkInterfaces())
                        if (n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                            return NetworkReachability.ReachableViaLocalAreaNetwork;
                }
                catch (Exception) { }
                return NetworkReachability.NotReachable;
            }
        }

        /// <summary>
        /// Only prints the link to stdout; Unity opens it in the system's browser.
        /// </summary>
        public static void OpenURL(string url) { Console.WriteLine("OpenURL: " + url); }

        // Level loading: this stand-in has no scenes, so a level load finishes at once and loads nothing.
        public static bool isLoadingLevel { get { return false; } }
        public static void LoadLevel(string name) { Debug.Log("LoadLevel: " + name); }
        public static void LoadLevelAdditive(string name) { Debug.Log("LoadLevelAdditive: " + name); }
        public static AsyncOperation LoadLevelAdditiveAsync(string name)
        {
            Debug.Log("LoadLevelAdditiveAsync: " + name);
            return new AsyncOperation { isDone = true, progress = 1f };
        }
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
        public float progress { get; internal set; }
    }

    public static class Screen
    {
        public static int width { get { return 720; } }
        public static int height { get { return 1280; } }
        /// <summary>
        /// Setting sleepTimeout here only stores the number; on a phone Unity applies it to the
        /// screen, NeverSleep keeping it on.
        /// </summary>
        public static int sleepTimeout { get; set; } = -2;
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
    }

    public static class SystemInfo
    {
        public static bool supportsRenderTextures { get { return true; } }

        /// <summary>From /etc/machine-id when there is one, else from the machine and user names.</summary>
        public static string deviceUniqueIdentifier
        {
            get
            {
                string id = null;
                try { if (File.Exists("/etc/machine-id")) id = File.ReadAllText("/etc/machine-id").Trim(); } catch (Exception) { }
                if (string.IsNullOrEmpty(id)) id = Environment.MachineName + "/" + Environment.UserName;
                byte[] hash = System.Security.Cryptography.SHA1.HashData(System.Text.Encoding.UTF8.GetBytes(id));
                return Convert.ToHexString(hash).ToLowerInvariant();
            }
        }
    }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; } = 1;
    }

    public static class Resources
    {
        /// <summary>
        /// Collects at once and returns an operation already done; Unity's UnloadUnusedAssets runs
        /// asynchronously and its AsyncOperation becomes done only on a later frame.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets()
        {
            GC.Collect();
            return new AsyncOperation { isDone = true, progress = 1f };
        }
    }

    public sealed class Font : Object { }

    public sealed class GUISkin : Object { }
}
