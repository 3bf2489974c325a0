// Stand-in for the game engine's UnityEngine API: the profiler, whose namespace the project's usings name (nothing is recorded).
namespace UnityEngine.Profiling {
    public static class Profiler {
    }
}
