// Stand-in for the game engine's UnityEngine API: coroutine wait until the next fixed step.
namespace UnityEngine {
    public sealed class WaitForFixedUpdate : YieldInstruction {
    }
}
