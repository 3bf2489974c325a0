// Stand-in for the game engine's UnityEngine API: how curves and animations behave outside their range.
namespace UnityEngine {
    public enum WrapMode {
        Once = 1,
        Loop = 2,
        PingPong = 4,
        Default = 0,
        ClampForever = 8,
        Clamp = 1
    }
}
