// Stand-in for the game engine's UnityEngine API: window modes.
namespace UnityEngine {
    public enum FullScreenMode {
        FullScreenWindow = 1,
        Windowed = 3
    }
}
