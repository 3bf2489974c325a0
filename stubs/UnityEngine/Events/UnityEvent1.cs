// Stand-in for the game engine's UnityEngine API: an event with 1 argument(s) whose listeners are called by Invoke.
using System;

namespace UnityEngine.Events {
    [Serializable]
    public class UnityEvent<T0> : UnityEventBase {
        public void AddListener(UnityAction<T0> call) {
            AddDelegate(call);
        }

        public void Invoke(T0 arg0) {
            foreach (Delegate d in Snapshot()) {
                try {
                    ((UnityAction<T0>)d)(arg0);
                } catch (Exception e) {
                    Report(e);
                }
            }
        }
    }
}
