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

        public static string version { get; set; } = "0.0.0";

        private static string _dataPath;

        // The game's own data folder, which holds its Resources; a host that starts from an assets folder sets it.
        public static string dataPath {
            get => _dataPath ?? EnsureDir(Path.Combine(DataRoot, "Data"));
            set => _dataPath = value;
        }

        public static string persistentDataPath => EnsureDir(Path.Combine(DataRoot, "Persistent"));

        public static int targetFrameRate { get; set; } = -1;

        // No tamper check exists here, so it reports the check as unavailable.
        public static bool genuineCheckAvailable => false;

        public static bool genuine => false;

        private static string EnsureDir(string path) {
            Directory.CreateDirectory(path);
            return path;
        }
    }
}
