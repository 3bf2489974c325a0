// Stand-in for the game engine's UnityEngine API: base of every engine object (name, lifetime, cloning).
using System.Collections.Generic;
using UnityEngine.Internal;

namespace UnityEngine {
    public class Object {
        private static int _nextInstanceId;

        private int _instanceId;
        private string _name;
        internal bool _destroyed;
        internal bool _destroyPending;

        public Object() {
            _instanceId = ++_nextInstanceId;
            _name = string.Empty;
        }

        public string name {
            get => GetObjectName();
            set => SetObjectName(value);
        }

        internal virtual string GetObjectName() => _name;

        internal virtual void SetObjectName(string value) {
            _name = value ?? string.Empty;
        }

        public int GetInstanceID() => _instanceId;

        public static bool operator ==(Object x, Object y) {
            bool xNull = (object)x == null || x._destroyed;
            bool yNull = (object)y == null || y._destroyed;
            if (xNull && yNull) {
                return true;
            }
            if (xNull || yNull) {
                return false;
            }
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y) => !(x == y);

        public static implicit operator bool(Object exists) => (object)exists != null && !exists._destroyed;

        /// <summary>
        /// Two different destroyed objects are unequal here, but Unity counts both as null and so
        /// as equal.
        /// </summary>
        public override bool Equals(object other) {
            if (other == null) {
                return _destroyed;
            }
            return ReferenceEquals(this, other);
        }

        public override int GetHashCode() => _instanceId;

        public override string ToString() => name + " (" + GetType().FullName + ")";

        public static T Instantiate<T>(T original) where T : Object => (T)ObjectCloner.Clone(original, null, false, null, null);

        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)ObjectCloner.Clone(original, parent, false, null, null);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object =>
            (T)ObjectCloner.Clone(original, parent, true, position, rotation);

        public static void Destroy(Object obj) {
            Destroy(obj, 0f);
        }

        public static void Destroy(Object obj, float t) {
            if ((object)obj == null || obj._destroyed || obj._destroyPending) {
                return;
            }
            obj._destroyPending = true;
            EngineLoop.ScheduleDestroy(obj, t);
        }

        internal virtual void DestroyNow() {
            _destroyed = true;
        }

        public static void DontDestroyOnLoad(Object target) {
            GameObject go = target as GameObject;
            if ((object)go == null && target is Component component) {
                go = component.gameObject;
            }
            if ((object)go != null) {
                SceneManagement.SceneManager.MoveToDontDestroyOnLoad(go.transform.root.gameObject);
            }
        }

        public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType<T>(false);

        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object {
            var result = new List<T>();
            foreach (Object o in ObjectRegistry.EnumerateSceneObjects(typeof(T), includeInactive)) {
                result.Add((T)o);
            }
            return result.ToArray();
        }
    }
}
