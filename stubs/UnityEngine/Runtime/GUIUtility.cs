// Stand-in for the game engine's UnityEngine API: the system clipboard (kept in memory).
namespace UnityEngine {
    public static class GUIUtility {
        public static string systemCopyBuffer { get; set; } = string.Empty;
    }
}
