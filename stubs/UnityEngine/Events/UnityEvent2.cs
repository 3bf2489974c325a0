// Stand-in for the game engine's UnityEngine API: an event with 2 argument(s) whose listeners are called by Invoke.
using System;

namespace UnityEngine.Events {
    [Serializable]
    public class UnityEvent<T0,T1> : UnityEventBase {
        public void AddListener(UnityAction<T0,T1> call) {
            AddDelegate(call);
        }

        public void RemoveListener(UnityAction<T0,T1> call) {
            RemoveDelegate(call);
        }

        public void Invoke(T0 arg0, T1 arg1) {
            foreach (Delegate d in Snapshot()) {
                try {
                    ((UnityAction<T0,T1>)d)(arg0, arg1);
                } catch (Exception e) {
                    Report(e);
                }
            }
        }
    }
}
