// Stand-in for the game engine's UnityEngine API: base of layout groups that size and place child rects.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI {
    public abstract class LayoutGroup : UIBehaviour, ILayoutElement, ILayoutGroup {
        [SerializeField] protected RectOffset m_Padding = new RectOffset();

        private readonly Vector2[] _min = new Vector2[1];
        private Vector2 _totalMin;
        private Vector2 _totalPreferred;
        private Vector2 _totalFlexible;

        public RectOffset padding {
            get => m_Padding;
            set => m_Padding = value;
        }

        protected RectTransform rectTransform => transform as RectTransform;

        protected List<RectTransform> rectChildren {
            get {
                var list = new List<RectTransform>();
                for (int i = 0; i < transform.childCount; i++) {
                    if (transform.GetChild(i) is RectTransform rt && rt.gameObject.activeInHierarchy) {
                        ILayoutIgnorer ignorer = rt.GetComponent<ILayoutIgnorer>();
                        if (ignorer == null || !ignorer.ignoreLayout) {
                            list.Add(rt);
                        }
                    }
                }
                return list;
            }
        }

        public virtual float minWidth => _totalMin.x;
        public virtual float preferredWidth => _totalPreferred.x;
        public virtual float flexibleWidth => _totalFlexible.x;
        public virtual float minHeight => _totalMin.y;
        public virtual float preferredHeight => _totalPreferred.y;
        public virtual float flexibleHeight => _totalFlexible.y;
        public virtual int layoutPriority => 0;

        public abstract void CalculateLayoutInputHorizontal();

        public abstract void CalculateLayoutInputVertical();

        public abstract void SetLayoutHorizontal();

        public abstract void SetLayoutVertical();

        protected void SetLayoutInputForAxis(float totalMin, float totalPreferred, float totalFlexible, int axis) {
            if (axis == 0) {
                _totalMin.x = totalMin;
                _totalPreferred.x = totalPreferred;
                _totalFlexible.x = totalFlexible;
            } else {
                _totalMin.y = totalMin;
                _totalPreferred.y = totalPreferred;
                _totalFlexible.y = totalFlexible;
            }
        }

        protected float GetTotalPreferredSize(int axis) => axis == 0 ? _totalPreferred.x : _totalPreferred.y;

        protected float GetStartOffset(int axis, float requiredSpaceWithoutPadding) {
            // Children are aligned to the upper left, so surplus space stays at the end.
            return axis == 0 ? padding.left : padding.top;
        }

        // Places a child along an axis, measured from the top-left of this rect.
        protected void SetChildAlongAxis(RectTransform rect, int axis, float pos, float size) {
            if (rect == null) {
                return;
            }
            Vector2 anchorMin = rect.anchorMin;
            Vector2 anchorMax = rect.anchorMax;
            anchorMin[axis] = axis == 0 ? 0f : 1f;
            anchorMax[axis] = axis == 0 ? 0f : 1f;
            rect.anchorMin = anchorMin;
            rect.anchorMax = anchorMax;
            Vector2 sizeDelta = rect.sizeDelta;
            sizeDelta[axis] = size;
            rect.sizeDelta = sizeDelta;
            Vector2 anchored = rect.anchoredPosition;
            anchored[axis] = axis == 0 ? pos + size * rect.pivot[axis] : -pos - size * (1f - rect.pivot[axis]);
            rect.anchoredPosition = anchored;
        }

        protected void SetChildAlongAxis(RectTransform rect, int axis, float pos) {
            SetChildAlongAxis(rect, axis, pos, rect.sizeDelta[axis]);
        }
    }
}
