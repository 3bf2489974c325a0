// Stand-in for the game engine's UnityEngine API: base of coroutine wait objects.
namespace UnityEngine {
    public class YieldInstruction {
    }
}
