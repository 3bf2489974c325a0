// Stand-in for the game engine's UnityEngine API: coordinate space for transform operations.
namespace UnityEngine {
    public enum Space {
        Self = 1
    }
}
