// Stand-in for the game engine's UnityEngine API: an event with 0 argument(s) whose listeners are called by Invoke.
using System;

namespace UnityEngine.Events {
    [Serializable]
    public class UnityEvent : UnityEventBase {
        public void AddListener(UnityAction call) {
            AddDelegate(call);
        }

        public void RemoveListener(UnityAction call) {
            RemoveDelegate(call);
        }

        public void Invoke() {
            foreach (Delegate d in Snapshot()) {
                try {
                    ((UnityAction)d)();
                } catch (Exception e) {
                    Report(e);
                }
            }
        }
    }
}
