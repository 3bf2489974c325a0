// Stand-in for the game engine's UnityEngine API: texture settings enums.
namespace UnityEngine {
    public enum FilterMode {
        Point = 0,
        Bilinear = 1,
        Trilinear = 2
    }

    public enum TextureWrapMode {
        Repeat = 0,
        Clamp = 1,
        Mirror = 2,
        MirrorOnce = 3
    }

    public enum TextureFormat {
        Alpha8 = 1,
        RGB24 = 3,
        RGBA32 = 4,
        ARGB32 = 5,
        RGB565 = 7,
        R16 = 9,
        DXT1 = 10,
        DXT5 = 12,
        BGRA32 = 14,
        RHalf = 15,
        RGBAHalf = 17,
        RFloat = 18,
        RGBAFloat = 20,
        BC7 = 25,
        R8 = 63
    }
}
