// Stand-in for the game engine's UnityEngine API: UI layout transform with anchors, pivot and size.

namespace UnityEngine {
    public sealed class RectTransform : Transform {
        public enum Axis {
            Vertical = 1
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
                // This copies anchoredPosition straight into localPosition whatever the anchors,
                // pivot or parent rect are. In Unity the two match only when the anchor reference
                // point lies on the parent's pivot.
                base.localPosition = new Vector3(value.x, value.y, lp.z);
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

        internal override void OnTransformChanged() {
            Vector3 lp = localPosition;
            _anchoredPosition = new Vector2(lp.x, lp.y);
        }
    }
}
