// Stand-in for Unity's UnityEngine.Application, RuntimePlatform, NetworkReachability and LogType (engine; not the real Unity code).
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11
    }

    public enum NetworkReachability
    {
        NotReachable = 0,
        ReachableViaLocalAreaNetwork = 2
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Application
    {
        // Each message that the logger lets through (Debug), for a log viewer.
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static LogCallback logMessageReceived;

        static string dataPath = Path.Combine(Path.GetTempPath(), "game-persistent");

        // The setters are stand-in only: the host (or a test) plays the device.
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.Android;
        public static bool isEditor => platform == RuntimePlatform.OSXEditor || platform == RuntimePlatform.WindowsEditor;
        public static string version { get; set; } = "1.0.0";
        public static string absoluteURL { get; set; } = "";   // the deep link that opened the app
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
        // The game's shipped StreamingAssets: data/StreamingAssets when the host has set the data folder.
        static string streamingPath;
        public static string streamingAssetsPath
        {
            get { return streamingPath ?? Path.Combine(EngineLoop.DataFolder ?? System.AppContext.BaseDirectory, "StreamingAssets"); }
            set { streamingPath = value; }
        }

        public static string persistentDataPath
        {
            get { Directory.CreateDirectory(dataPath); return dataPath; }
            set { dataPath = value; }
        }

        // Stand-in only: what the game asked the device to do; the host opens the browser (OpenBrowser).
        public static string LastOpenedURL;
        public static bool QuitRequested;
        public static System.Action<string> OpenBrowser;

        public static void OpenURL(string url) { LastOpenedURL = url; OpenBrowser?.Invoke(url); }
        public static void Quit() { QuitRequested = true; }
    }

    public static class Screen
    {
        // A landscape phone: the battle lays out its hand and board across about 17 world units.
        public static int width => 1920;
        public static int height => 1080;
        public static int sleepTimeout { get; set; }
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
    }

    public static class SystemInfo
    {
        // A GUID kept beside the PlayerPrefs, made on first use.
        public static string deviceUniqueIdentifier
        {
            get
            {
                string file = Path.Combine(PlayerPrefs.Folder, "device-id.txt");
                if (File.Exists(file)) return File.ReadAllText(file).Trim();
                string id = System.Guid.NewGuid().ToString("N");
                Directory.CreateDirectory(PlayerPrefs.Folder);
                File.WriteAllText(file, id);
                return id;
            }
        }
    }
}
