// Stand-in for the game engine's UnityEngine API: base of the listener lists behind UnityEvent.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events {
    [Serializable]
    public abstract class UnityEventBase {
        internal readonly List<Delegate> _listeners = new List<Delegate>();

        internal void AddDelegate(Delegate call) {
            if (call != null) {
                _listeners.Add(call);
            }
        }

        internal Delegate[] Snapshot() => _listeners.ToArray();

        internal static void Report(Exception e) {
            Debug.LogException(e);
        }
    }
}
