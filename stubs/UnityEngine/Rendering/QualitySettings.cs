// Stand-in for the game engine's UnityEngine API: quality settings (held values).
namespace UnityEngine {
    public static class QualitySettings {
        public static int vSyncCount { get; set; } = 1;
    }
}
