// Stand-in for the game engine's UnityEngine API: coroutine wait in scaled time.
namespace UnityEngine {
    public sealed class WaitForSeconds : YieldInstruction {
        internal readonly float Seconds;

        public WaitForSeconds(float seconds) {
            Seconds = seconds;
        }
    }
}
