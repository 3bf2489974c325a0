// Stand-in for the game engine's UnityEngine API: profiler sample markers (no-op, nothing is recorded).
namespace UnityEngine.Profiling {
    public static class Profiler {
        public static bool enabled { get; set; }

        public static void BeginSample(string name) {
        }

        public static void BeginSample(string name, Object targetObject) {
        }

        public static void EndSample() {
        }
    }
}
