// Stand-in for the game engine's UnityEngine API: an event with 3 argument(s) whose listeners are called by Invoke.
using System;

namespace UnityEngine.Events {
    [Serializable]
    public class UnityEvent<T0,T1,T2> : UnityEventBase {
        public void AddListener(UnityAction<T0,T1,T2> call) {
            AddDelegate(call);
        }

        public void RemoveListener(UnityAction<T0,T1,T2> call) {
            RemoveDelegate(call);
        }

        public void Invoke(T0 arg0, T1 arg1, T2 arg2) {
            foreach (Delegate d in Snapshot()) {
                try {
                    ((UnityAction<T0,T1,T2>)d)(arg0, arg1, arg2);
                } catch (Exception e) {
                    Report(e);
                }
            }
        }
    }
}
