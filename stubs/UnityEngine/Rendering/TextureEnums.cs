// Stand-in for the game engine's UnityEngine API: texture settings enums.
namespace UnityEngine {
    public enum FilterMode {
        Point = 0,
        Bilinear = 1,
    }

    public enum TextureWrapMode {
        Repeat = 0,
    }

    public enum TextureFormat {
        Alpha8 = 1,
        RGBA32 = 4,
        ARGB32 = 5,
        R8 = 63
    }
}
