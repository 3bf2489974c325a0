// Stand-in for the game engine's UnityEngine API: a part attached to a GameObject.
using System.Collections.Generic;

namespace UnityEngine {
    public class Component : Object {
        internal GameObject _gameObject;

        public GameObject gameObject => _gameObject;

        public Transform transform => (object)_gameObject != null ? _gameObject.transform : null;

        public string tag {
            get => _gameObject.tag;
            set => _gameObject.tag = value;
        }

        internal override string GetObjectName() => (object)_gameObject != null ? _gameObject.name : base.GetObjectName();

        internal override void SetObjectName(string value) {
            if ((object)_gameObject != null) {
                _gameObject.name = value;
            } else {
                base.SetObjectName(value);
            }
        }

        /// <summary>
        /// Unlike Unity's Component, this stub offers no CompareTag, TryGetComponent or non-generic
        /// GetComponent(Type).
        /// </summary>
        public T GetComponent<T>() => _gameObject.GetComponent<T>();

        public T[] GetComponents<T>() => _gameObject.GetComponents<T>();

        public void GetComponents<T>(List<T> results) => _gameObject.GetComponents(results);

        public T GetComponentInChildren<T>() => _gameObject.GetComponentInChildren<T>(false);

        public T GetComponentInChildren<T>(bool includeInactive) => _gameObject.GetComponentInChildren<T>(includeInactive);

        public T[] GetComponentsInChildren<T>() => _gameObject.GetComponentsInChildren<T>(false);

        public T[] GetComponentsInChildren<T>(bool includeInactive) => _gameObject.GetComponentsInChildren<T>(includeInactive);

        public T GetComponentInParent<T>() => _gameObject.GetComponentInParent<T>(false);

        public T[] GetComponentsInParent<T>() => _gameObject.GetComponentsInParent<T>(false);

        internal virtual void OnAttached() {
        }

        // Runs when the owning hierarchy becomes active or inactive (or the component is added/removed).
        internal virtual void OnActivationChanged(bool active) {
        }

        internal override void DestroyNow() {
            if (_destroyed) {
                return;
            }
            if (this is Transform) {
                Debug.LogError("Destroying the Transform of a GameObject is not allowed; destroy the GameObject instead.");
                return;
            }
            if ((object)_gameObject != null && _gameObject.activeInHierarchy) {
                OnActivationChanged(false);
            }
            OnBeforeDestroy();
            if ((object)_gameObject != null) {
                _gameObject.RemoveComponentInternal(this);
            }
            base.DestroyNow();
        }

        internal virtual void OnBeforeDestroy() {
        }
    }
}
