// Stand-in for the game engine's UnityEngine API: application information. Paths point at a folder under the user's data directory.
using System;
using System.IO;

namespace UnityEngine {
    public static class Application {
        private static string _dataRoot;

        private static string DataRoot {
            get {
                if (_dataRoot == null) {
                    string root = Environment.GetEnvironmentVariable("ENGINE_STANDIN_DATA");
                    if (string.IsNullOrEmpty(root)) {
                        root = Path.Combine(Path.GetTempPath(), "engine-standin");
                    }
                    _dataRoot = root;
                }
                return _dataRoot;
            }
        }

        public static bool isEditor => false;

        public static bool isPlaying => true;

        public static bool isFocused => true;

        public static bool isBatchMode => true;

        public static string version { get; set; } = "0.0.0";

        public static string productName { get; set; } = "Game";

        public static string companyName { get; set; } = string.Empty;

        public static string identifier { get; set; } = string.Empty;

        public static string unityVersion => "2022.3.0f1";

        public static string dataPath => EnsureDir(Path.Combine(DataRoot, "Data"));

        public static string persistentDataPath => EnsureDir(Path.Combine(DataRoot, "Persistent"));

        public static string streamingAssetsPath => EnsureDir(Path.Combine(DataRoot, "StreamingAssets"));

        public static string temporaryCachePath => EnsureDir(Path.Combine(DataRoot, "Cache"));

        public static int targetFrameRate { get; set; } = -1;

        public static bool runInBackground { get; set; } = true;

        // No tamper check exists here, so it reports the check as unavailable.
        public static bool genuineCheckAvailable => false;

        public static bool genuine => true;

        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;

        public static SystemLanguage systemLanguage => SystemLanguage.English;

        public static NetworkReachability internetReachability => NetworkReachability.NotReachable;

        public static event Action quitting;

        public static event Action<bool> focusChanged;

        public static event LogCallback logMessageReceived;

        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static void Quit() {
            Quit(0);
        }

        public static void Quit(int exitCode) {
            quitting?.Invoke();
        }

        public static void OpenURL(string url) {
            Debug.Log("OpenURL: " + url);
        }

        internal static void RaiseLog(string condition, LogType type) {
            logMessageReceived?.Invoke(condition, string.Empty, type);
        }

        private static string EnsureDir(string path) {
            Directory.CreateDirectory(path);
            return path;
        }
    }
}
