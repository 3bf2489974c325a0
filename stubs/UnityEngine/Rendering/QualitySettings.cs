// Stand-in for the game engine's UnityEngine API: quality settings (held values).
namespace UnityEngine {
    public static class QualitySettings {
        public static int vSyncCount { get; set; } = 1;

        public static int antiAliasing { get; set; }

        public static int GetQualityLevel() => _level;

        public static void SetQualityLevel(int index) => _level = index;

        public static void SetQualityLevel(int index, bool applyExpensiveChanges) => _level = index;

        private static int _level;
    }
}
