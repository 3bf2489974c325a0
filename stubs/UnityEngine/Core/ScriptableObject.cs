// Stand-in for the game engine's UnityEngine API: data asset object.
using System;
using UnityEngine.Internal;

namespace UnityEngine {
    public class ScriptableObject : Object {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        public static ScriptableObject CreateInstance(Type type) {
            // Abstract types throw here; Unity logs and returns null.
            var instance = (ScriptableObject)Activator.CreateInstance(type, true);
            instance.name = string.Empty;
            instance.RaiseCreated();
            return instance;
        }

        internal void RaiseCreated() {
            MessageDispatcher.Send(this, "Awake");
            MessageDispatcher.Send(this, "OnEnable");
        }

        internal override void DestroyNow() {
            MessageDispatcher.Send(this, "OnDisable");
            MessageDispatcher.Send(this, "OnDestroy");
            base.DestroyNow();
        }
    }
}
