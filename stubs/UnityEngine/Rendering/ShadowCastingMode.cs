// Stand-in for the game engine's UnityEngine API: renderer shadow modes.
namespace UnityEngine.Rendering {
    public enum ShadowCastingMode {
        Off = 0,
        On = 1,
    }
}
