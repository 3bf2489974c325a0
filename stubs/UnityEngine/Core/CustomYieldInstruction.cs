// Stand-in for the game engine's UnityEngine API: coroutine wait driven by keepWaiting.
using System.Collections;

namespace UnityEngine {
    public abstract class CustomYieldInstruction : IEnumerator {
        public abstract bool keepWaiting { get; }

        public object Current => null;

        public bool MoveNext() => keepWaiting;

        public virtual void Reset() {
        }
    }
}
