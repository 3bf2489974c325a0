// Stand-in for the game engine's UnityEngine API: a node in the scene holding components.
using System;
using System.Collections.Generic;
using UnityEngine.Internal;
using UnityEngine.SceneManagement;

namespace UnityEngine {
    /// <summary>
    /// Unlike Unity's GameObject, this stub has no CompareTag, SendMessage, TryGetComponent, Find
    /// or FindWithTag.
    /// </summary>
    public sealed class GameObject : Object {
        private readonly List<Component> _components = new List<Component>();
        private Transform _transform;
        private bool _activeSelf = true;
        private string _tag = "Untagged";
        internal int _sceneHandle;

        public GameObject() : this("New Game Object") {
        }

        public GameObject(string name) : this(name, null) {
        }

        public GameObject(string name, params Type[] components) {
            this.name = name;
            bool wantsRect = false;
            if (components != null) {
                foreach (Type t in components) {
                    if (t == typeof(RectTransform)) {
                        wantsRect = true;
                    }
                }
            }
            _transform = wantsRect ? new RectTransform() : new Transform();
            _transform._gameObject = this;
            _components.Add(_transform);
            ObjectRegistry.AddGameObject(this);
            _sceneHandle = SceneManager.ActiveSceneHandle;
            if (components != null) {
                foreach (Type t in components) {
                    if (!typeof(Transform).IsAssignableFrom(t)) {
                        AddComponent(t);
                    }
                }
            }
        }

        // Creates a GameObject with no callbacks fired yet; used while cloning.
        internal GameObject(string name, Transform transformTemplate, bool activeSelf) {
            this.name = name;
            _activeSelf = activeSelf;
            _transform = transformTemplate is RectTransform ? new RectTransform() : new Transform();
            _transform._gameObject = this;
            _components.Add(_transform);
            ObjectRegistry.AddGameObject(this);
            _sceneHandle = SceneManager.ActiveSceneHandle;
        }

        public Transform transform => _transform;

        public bool activeSelf => _activeSelf;

        public bool activeInHierarchy {
            get {
                if (!_activeSelf || _destroyed) {
                    return false;
                }
                Transform p = _transform.parent;
                return (object)p == null || p.gameObject.activeInHierarchy;
            }
        }

        /// <summary>
        /// Any value is stored here, while Unity reports an error for a layer outside the range 0
        /// to 31.
        /// </summary>
        public int layer { get; set; }

        public string tag {
            get => _tag;
            // Any string is accepted as a tag here, while Unity reports an error for a tag not
            // defined in the project.
            set => _tag = value ?? "Untagged";
        }

        public Scene scene => SceneManager.GetSceneByHandle(_sceneHandle);

        internal IReadOnlyList<Component> Components => _components;

        public void SetActive(bool value) {
            if (_activeSelf == value) {
                return;
            }
            bool wasActive = activeInHierarchy;
            _activeSelf = value;
            bool isActive = activeInHierarchy;
            if (wasActive != isActive) {
                PropagateActivation(isActive);
            }
        }

        internal void PropagateActivation(bool active) {
            foreach (Component c in _components.ToArray()) {
                if (!c._destroyed) {
                    c.OnActivationChanged(active);
                }
            }
            for (int i = 0; i < _transform.childCount; i++) {
                GameObject child = _transform.GetChild(i).gameObject;
                if (child._activeSelf) {
                    child.PropagateActivation(active);
                }
            }
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType) {
            if (typeof(Transform).IsAssignableFrom(componentType)) {
                if (componentType == typeof(RectTransform) && !(_transform is RectTransform)) {
                    var rect = new RectTransform();
                    rect.CopyFrom(_transform);
                    rect._gameObject = this;
                    _components[_components.IndexOf(_transform)] = rect;
                    _transform.ReplaceWith(rect);
                    _transform = rect;
                    return rect;
                }
                return _transform;
            }
            foreach (object attr in componentType.GetCustomAttributes(typeof(RequireComponent), true)) {
                var req = (RequireComponent)attr;
                EnsureComponent(req.m_Type0);
                EnsureComponent(req.m_Type1);
                EnsureComponent(req.m_Type2);
            }
            // An abstract component type makes this throw, whereas Unity logs an error and returns
            // null.
            var component = (Component)Activator.CreateInstance(componentType, true);
            AttachComponent(component);
            if (activeInHierarchy) {
                component.OnActivationChanged(true);
            }
            return component;
        }

        private void EnsureComponent(Type type) {
            if (type != null && GetComponent(type) == null) {
                AddComponent(type);
            }
        }

        internal void AttachComponent(Component component) {
            component._gameObject = this;
            _components.Add(component);
            component.OnAttached();
        }

        internal void RemoveComponentInternal(Component component) {
            _components.Remove(component);
        }

        public T GetComponent<T>() {
            foreach (Component c in _components) {
                if (c is T t && !c._destroyed) {
                    return t;
                }
            }
            return default;
        }

        public Component GetComponent(Type type) {
            foreach (Component c in _components) {
                if (type.IsInstanceOfType(c) && !c._destroyed) {
                    return c;
                }
            }
            return null;
        }

        public T[] GetComponents<T>() {
            var result = new List<T>();
            GetComponents(result);
            return result.ToArray();
        }

        public void GetComponents<T>(List<T> results) {
            results.Clear();
            foreach (Component c in _components) {
                if (c is T t && !c._destroyed) {
                    results.Add(t);
                }
            }
        }

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);

        public T GetComponentInChildren<T>(bool includeInactive) {
            if (!includeInactive && !activeInHierarchy) {
                return default;
            }
            T own = GetComponent<T>();
            if (own != null) {
                return own;
            }
            for (int i = 0; i < _transform.childCount; i++) {
                T found = _transform.GetChild(i).gameObject.GetComponentInChildren<T>(includeInactive);
                if (found != null) {
                    return found;
                }
            }
            return default;
        }

        public Component GetComponentInChildren(Type type, bool includeInactive) {
            if (!includeInactive && !activeInHierarchy) {
                return null;
            }
            Component own = GetComponent(type);
            if ((object)own != null) {
                return own;
            }
            for (int i = 0; i < _transform.childCount; i++) {
                Component found = _transform.GetChild(i).gameObject.GetComponentInChildren(type, includeInactive);
                if ((object)found != null) {
                    return found;
                }
            }
            return null;
        }

        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

        public T[] GetComponentsInChildren<T>(bool includeInactive) {
            var result = new List<T>();
            GetComponentsInChildren(includeInactive, result);
            return result.ToArray();
        }

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) {
            results.Clear();
            CollectInChildren(includeInactive, results);
        }

        private void CollectInChildren<T>(bool includeInactive, List<T> results) {
            if (!includeInactive && !activeInHierarchy) {
                return;
            }
            foreach (Component c in _components) {
                if (c is T t && !c._destroyed) {
                    results.Add(t);
                }
            }
            for (int i = 0; i < _transform.childCount; i++) {
                _transform.GetChild(i).gameObject.CollectInChildren(includeInactive, results);
            }
        }

        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);

        public T GetComponentInParent<T>(bool includeInactive) {
            for (Transform t = _transform; (object)t != null; t = t.parent) {
                GameObject go = t.gameObject;
                if (!includeInactive && !go.activeInHierarchy) {
                    continue;
                }
                T found = go.GetComponent<T>();
                if (found != null) {
                    return found;
                }
            }
            return default;
        }

        public T[] GetComponentsInParent<T>(bool includeInactive) {
            var result = new List<T>();
            for (Transform t = _transform; (object)t != null; t = t.parent) {
                GameObject go = t.gameObject;
                if (!includeInactive && !go.activeInHierarchy) {
                    continue;
                }
                foreach (Component c in go._components) {
                    if (c is T found && !c._destroyed) {
                        result.Add(found);
                    }
                }
            }
            return result.ToArray();
        }

        internal override void DestroyNow() {
            if (_destroyed) {
                return;
            }
            bool wasActive = activeInHierarchy;
            for (int i = _transform.childCount - 1; i >= 0; i--) {
                _transform.GetChild(i).gameObject.DestroyNow();
            }
            foreach (Component c in _components.ToArray()) {
                if (c is Transform) {
                    continue;
                }
                if (wasActive) {
                    c.OnActivationChanged(false);
                }
                c.OnBeforeDestroy();
                c._destroyed = true;
            }
            _transform.DetachFromParentInternal();
            _transform._destroyed = true;
            _components.Clear();
            ObjectRegistry.RemoveGameObject(this);
            base.DestroyNow();
        }
    }
}
