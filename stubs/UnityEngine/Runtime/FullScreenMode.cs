// Stand-in for the game engine's UnityEngine API: window modes.
namespace UnityEngine {
    public enum FullScreenMode {
        ExclusiveFullScreen = 0,
        FullScreenWindow = 1,
        MaximizedWindow = 2,
        Windowed = 3
    }
}
