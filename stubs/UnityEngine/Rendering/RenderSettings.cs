// Stand-in for the game engine's UnityEngine API: scene render settings (held values).
namespace UnityEngine {
    public static class RenderSettings {
        public static bool fog { get; set; }

        public static float fogStartDistance { get; set; }

        public static float fogEndDistance { get; set; } = 300f;
    }
}
