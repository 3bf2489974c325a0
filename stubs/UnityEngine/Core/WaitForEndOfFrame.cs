// Stand-in for the game engine's UnityEngine API: coroutine wait until the end of the frame.
namespace UnityEngine {
    public sealed class WaitForEndOfFrame : YieldInstruction {
    }
}
