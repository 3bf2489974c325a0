// Stand-in for the game engine's UnityEngine API: an event with 4 argument(s) whose listeners are called by Invoke.
using System;

namespace UnityEngine.Events {
    [Serializable]
    public class UnityEvent<T0,T1,T2,T3> : UnityEventBase {
        public void AddListener(UnityAction<T0,T1,T2,T3> call) {
            AddDelegate(call);
        }

        public void RemoveListener(UnityAction<T0,T1,T2,T3> call) {
            RemoveDelegate(call);
        }

        public void Invoke(T0 arg0, T1 arg1, T2 arg2, T3 arg3) {
            foreach (Delegate d in Snapshot()) {
                try {
                    ((UnityAction<T0,T1,T2,T3>)d)(arg0, arg1, arg2, arg3);
                } catch (Exception e) {
                    Report(e);
                }
            }
        }
    }
}
