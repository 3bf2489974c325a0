// Stand-in for the game engine's UnityEngine API: base of the listener lists behind UnityEvent.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events {
    [Serializable]
    public abstract class UnityEventBase {
        internal readonly List<Delegate> _listeners = new List<Delegate>();

        public int GetPersistentEventCount() => 0;

        public void RemoveAllListeners() {
            _listeners.Clear();
        }

        internal void AddDelegate(Delegate call) {
            if (call != null) {
                _listeners.Add(call);
            }
        }

        internal void RemoveDelegate(Delegate call) {
            int index = _listeners.FindLastIndex(d => d.Equals(call));
            if (index >= 0) {
                _listeners.RemoveAt(index);
            }
        }

        internal Delegate[] Snapshot() => _listeners.ToArray();

        internal static void Report(Exception e) {
            Debug.LogException(e);
        }
    }
}
