// Stand-in for the game engine's UnityEngine API: coroutine wait in unscaled time.
namespace UnityEngine {
    public class WaitForSecondsRealtime : CustomYieldInstruction {
        private float _waitUntil = -1f;

        public WaitForSecondsRealtime(float time) {
            waitTime = time;
        }

        public float waitTime { get; set; }

        public override bool keepWaiting {
            get {
                if (_waitUntil < 0f) {
                    _waitUntil = Time.realtimeSinceStartup + waitTime;
                }
                bool waiting = Time.realtimeSinceStartup < _waitUntil;
                if (!waiting) {
                    _waitUntil = -1f;
                }
                return waiting;
            }
        }
    }
}
