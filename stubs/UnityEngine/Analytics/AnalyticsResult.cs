// Stand-in for the game engine's UnityEngine API: result codes of the engine's analytics service (nothing is sent).
namespace UnityEngine.Analytics {
    public enum AnalyticsResult {
    }
}
