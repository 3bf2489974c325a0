// Stand-in for the game engine's UnityEngine API: UI layout transform with anchors, pivot and size.
using System;

namespace UnityEngine {
    public sealed class RectTransform : Transform {
        public enum Axis {
            Horizontal = 0,
            Vertical = 1
        }

        public enum Edge {
            Left = 0,
            Right = 1,
            Top = 2,
            Bottom = 3
        }

        private Vector2 _anchorMin = new Vector2(0.5f, 0.5f);
        private Vector2 _anchorMax = new Vector2(0.5f, 0.5f);
        private Vector2 _pivot = new Vector2(0.5f, 0.5f);
        private Vector2 _sizeDelta = new Vector2(100f, 100f);
        private Vector2 _anchoredPosition = Vector2.zero;

        internal RectTransform() {
        }

        public Vector2 anchorMin {
            get => _anchorMin;
            set => _anchorMin = value;
        }

        public Vector2 anchorMax {
            get => _anchorMax;
            set => _anchorMax = value;
        }

        public Vector2 pivot {
            get => _pivot;
            set => _pivot = value;
        }

        public Vector2 sizeDelta {
            get => _sizeDelta;
            set => _sizeDelta = value;
        }

        public Vector2 anchoredPosition {
            get => _anchoredPosition;
            set {
                _anchoredPosition = value;
                Vector3 lp = localPosition;
                base.localPosition = new Vector3(value.x, value.y, lp.z);
            }
        }

        public Vector3 anchoredPosition3D {
            get => new Vector3(_anchoredPosition.x, _anchoredPosition.y, localPosition.z);
            set {
                _anchoredPosition = new Vector2(value.x, value.y);
                base.localPosition = value;
            }
        }

        public Vector2 offsetMin {
            get => _anchoredPosition - Vector2.Scale(_sizeDelta, _pivot);
            set {
                Vector2 offset = value - offsetMin;
                _sizeDelta -= offset;
                anchoredPosition = _anchoredPosition + Vector2.Scale(offset, Vector2.one - _pivot);
            }
        }

        public Vector2 offsetMax {
            get => _anchoredPosition + Vector2.Scale(_sizeDelta, Vector2.one - _pivot);
            set {
                Vector2 offset = value - offsetMax;
                _sizeDelta += offset;
                anchoredPosition = _anchoredPosition + Vector2.Scale(offset, _pivot);
            }
        }

        private Vector2 ParentSize {
            get {
                if (parent is RectTransform p) {
                    return p.rect.size;
                }
                return Vector2.zero;
            }
        }

        public Rect rect {
            get {
                Vector2 size = Vector2.Scale(ParentSize, _anchorMax - _anchorMin) + _sizeDelta;
                return new Rect(-_pivot.x * size.x, -_pivot.y * size.y, size.x, size.y);
            }
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size) {
            int i = (int)axis;
            Vector2 parentSize = ParentSize;
            Vector2 delta = _sizeDelta;
            delta[i] = size - parentSize[i] * (_anchorMax[i] - _anchorMin[i]);
            _sizeDelta = delta;
        }

        public void SetInsetAndSizeFromParentEdge(Edge edge, float inset, float size) {
            int axis = edge == Edge.Top || edge == Edge.Bottom ? 1 : 0;
            bool end = edge == Edge.Top || edge == Edge.Right;
            float anchorValue = end ? 1f : 0f;
            Vector2 min = _anchorMin;
            Vector2 max = _anchorMax;
            min[axis] = anchorValue;
            max[axis] = anchorValue;
            _anchorMin = min;
            _anchorMax = max;
            Vector2 sd = _sizeDelta;
            sd[axis] = size;
            _sizeDelta = sd;
            Vector2 pos = _anchoredPosition;
            pos[axis] = end ? -inset - size * (1f - _pivot[axis]) : inset + size * _pivot[axis];
            anchoredPosition = pos;
        }

        public void GetLocalCorners(Vector3[] fourCornersArray) {
            Rect r = rect;
            fourCornersArray[0] = new Vector3(r.xMin, r.yMin, 0f);
            fourCornersArray[1] = new Vector3(r.xMin, r.yMax, 0f);
            fourCornersArray[2] = new Vector3(r.xMax, r.yMax, 0f);
            fourCornersArray[3] = new Vector3(r.xMax, r.yMin, 0f);
        }

        public void GetWorldCorners(Vector3[] fourCornersArray) {
            GetLocalCorners(fourCornersArray);
            for (int i = 0; i < 4; i++) {
                fourCornersArray[i] = TransformPoint(fourCornersArray[i]);
            }
        }

        public void ForceUpdateRectTransforms() {
        }

        internal override void OnTransformChanged() {
            Vector3 lp = localPosition;
            _anchoredPosition = new Vector2(lp.x, lp.y);
        }
    }
}
