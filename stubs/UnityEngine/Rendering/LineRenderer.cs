// Stand-in for the game engine's UnityEngine API: line renderer (holds nothing; draws nothing).

namespace UnityEngine {
    public sealed class LineRenderer : Renderer {
    }
}
