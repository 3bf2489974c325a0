// Stand-in for the game engine's UnityEngine API: position, rotation, scale and hierarchy of a GameObject.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine {
    public class Transform : Component, IEnumerable {
        private Transform _parent;
        private readonly List<Transform> _children = new List<Transform>();
        private Vector3 _localPosition = Vector3.zero;
        private Quaternion _localRotation = Quaternion.identity;
        private Vector3 _localScale = Vector3.one;

        protected internal Transform() {
        }

        public bool hasChanged { get; set; }

        public Transform parent {
            get => _parent;
            set => SetParent(value, true);
        }

        public Transform root {
            get {
                Transform t = this;
                while ((object)t._parent != null) {
                    t = t._parent;
                }
                return t;
            }
        }

        public int childCount => _children.Count;

        public Vector3 localPosition {
            get => _localPosition;
            set {
                _localPosition = value;
                MarkChanged();
            }
        }

        public Quaternion localRotation {
            get => _localRotation;
            set {
                _localRotation = value;
                MarkChanged();
            }
        }

        public Vector3 localScale {
            get => _localScale;
            set {
                _localScale = value;
                MarkChanged();
            }
        }

        public Vector3 position {
            get => (object)_parent == null ? _localPosition : _parent.TransformPoint(_localPosition);
            set => localPosition = (object)_parent == null ? value : _parent.InverseTransformPoint(value);
        }

        public Quaternion rotation {
            get => (object)_parent == null ? _localRotation : _parent.rotation * _localRotation;
            set => localRotation = (object)_parent == null ? value : Quaternion.Inverse(_parent.rotation) * value;
        }

        /// <summary>
        /// This multiplies the local scales component-wise and ignores rotations. Unity derives
        /// lossyScale from the world matrix, so the results differ when a rotated child sits under
        /// a non-uniformly scaled parent.
        /// </summary>
        public Vector3 lossyScale => (object)_parent == null ? _localScale : Vector3.Scale(_parent.lossyScale, _localScale);

        public Vector3 up {
            get => rotation * Vector3.up;
            set => rotation = Quaternion.FromToRotation(Vector3.up, value);
        }

        public Vector3 forward {
            get => rotation * Vector3.forward;
            set => rotation = Quaternion.LookRotation(value);
        }

        public Matrix4x4 localToWorldMatrix {
            get {
                Matrix4x4 local = Matrix4x4.TRS(_localPosition, _localRotation, _localScale);
                return (object)_parent == null ? local : _parent.localToWorldMatrix * local;
            }
        }

        private void MarkChanged() {
            hasChanged = true;
            OnTransformChanged();
        }

        internal virtual void OnTransformChanged() {
        }

        public void SetParent(Transform p) {
            SetParent(p, true);
        }

        public void SetParent(Transform p, bool worldPositionStays) {
            if (ReferenceEquals(p, _parent)) {
                return;
            }
            for (Transform t = p; (object)t != null; t = t._parent) {
                if (ReferenceEquals(t, this)) {
                    Debug.LogError("Cannot parent a transform to one of its own children.");
                    return;
                }
            }
            bool wasActive = gameObject.activeInHierarchy;
            Vector3 worldPos = position;
            Quaternion worldRot = rotation;
            Vector3 worldScale = lossyScale;
            if ((object)_parent != null) {
                _parent._children.Remove(this);
            }
            _parent = p;
            if ((object)p != null) {
                p._children.Add(this);
                SetSceneRecursive(p.gameObject._sceneHandle);
            }
            if (worldPositionStays) {
                position = worldPos;
                rotation = worldRot;
                if ((object)p == null) {
                    localScale = worldScale;
                } else {
                    Vector3 ps = p.lossyScale;
                    localScale = new Vector3(
                        ps.x != 0f ? worldScale.x / ps.x : 0f,
                        ps.y != 0f ? worldScale.y / ps.y : 0f,
                        ps.z != 0f ? worldScale.z / ps.z : 0f);
                }
            }
            MarkChanged();
            bool isActive = gameObject.activeInHierarchy;
            if (wasActive != isActive) {
                gameObject.PropagateActivation(isActive);
            }
        }

        private void SetSceneRecursive(int handle) {
            gameObject._sceneHandle = handle;
            foreach (Transform child in _children) {
                child.SetSceneRecursive(handle);
            }
        }

        internal void SetParentWithoutCallbacks(Transform p) {
            _parent = p;
            p?._children.Add(this);
        }

        internal void DetachFromParentInternal() {
            if ((object)_parent != null) {
                _parent._children.Remove(this);
                _parent = null;
            }
        }

        internal void CopyFrom(Transform other) {
            _localPosition = other._localPosition;
            _localRotation = other._localRotation;
            _localScale = other._localScale;
        }

        // Puts 'replacement' in this transform's place in the hierarchy (used when a Transform becomes a RectTransform).
        internal void ReplaceWith(Transform replacement) {
            replacement._parent = _parent;
            if ((object)_parent != null) {
                int index = _parent._children.IndexOf(this);
                _parent._children[index] = replacement;
            }
            foreach (Transform child in _children) {
                child._parent = replacement;
                replacement._children.Add(child);
            }
            _children.Clear();
            _parent = null;
            _destroyed = true;
        }

        public Transform GetChild(int index) {
            if (index < 0 || index >= _children.Count) {
                throw new UnityException("Transform child out of bounds");
            }
            return _children[index];
        }

        public int GetSiblingIndex() => (object)_parent == null ? 0 : _parent._children.IndexOf(this);

        public void SetSiblingIndex(int index) {
            if ((object)_parent == null) {
                return;
            }
            List<Transform> siblings = _parent._children;
            siblings.Remove(this);
            index = Math.Max(0, Math.Min(index, siblings.Count));
            siblings.Insert(index, this);
        }

        public void SetAsLastSibling() {
            if ((object)_parent != null) {
                SetSiblingIndex(_parent._children.Count - 1);
            }
        }

        public Transform Find(string n) {
            if (string.IsNullOrEmpty(n)) {
                return null;
            }
            string[] parts = n.Split('/');
            Transform current = this;
            foreach (string part in parts) {
                Transform next = null;
                foreach (Transform child in current._children) {
                    if (child.name == part) {
                        next = child;
                        break;
                    }
                }
                if ((object)next == null) {
                    return null;
                }
                current = next;
            }
            return current;
        }

        public bool IsChildOf(Transform parent) {
            for (Transform t = this; (object)t != null; t = t._parent) {
                if (ReferenceEquals(t, parent)) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// This uses the world rotation and lossyScale rather than localToWorldMatrix. Under a
        /// rotated parent with non-uniform scale it can therefore disagree with that matrix and
        /// with Unity, which applies the full matrix, skew included.
        /// </summary>
        public Vector3 TransformPoint(Vector3 p) => position + rotation * Vector3.Scale(lossyScale, p);

        public Vector3 InverseTransformPoint(Vector3 p) {
            Vector3 local = Quaternion.Inverse(rotation) * (p - position);
            Vector3 s = lossyScale;
            return new Vector3(
                s.x != 0f ? local.x / s.x : 0f,
                s.y != 0f ? local.y / s.y : 0f,
                s.z != 0f ? local.z / s.z : 0f);
        }

        public void Rotate(Vector3 axis, float angle) {
            Rotate(axis, angle, Space.Self);
        }

        public void Rotate(Vector3 axis, float angle, Space relativeTo) {
            if (relativeTo == Space.Self) {
                localRotation = _localRotation * Quaternion.AngleAxis(angle, axis);
            } else {
                rotation = Quaternion.AngleAxis(angle, axis) * rotation;
            }
        }

        public void RotateAround(Vector3 point, Vector3 axis, float angle) {
            Quaternion q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }

        public IEnumerator GetEnumerator() => new ChildEnumerator(this);

        private sealed class ChildEnumerator : IEnumerator {
            private readonly Transform _outer;
            private int _index = -1;

            public ChildEnumerator(Transform outer) {
                _outer = outer;
            }

            public object Current => _outer.GetChild(_index);

            public bool MoveNext() {
                _index++;
                return _index < _outer.childCount;
            }

            public void Reset() {
                _index = -1;
            }
        }
    }
}
