// Stand-in for the game engine's UnityEngine API: lays children out in a row or column.
using System;
using System.Collections.Generic;

namespace UnityEngine.UI {
    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup {
        [SerializeField] protected float m_Spacing;
        [SerializeField] protected bool m_ChildForceExpandWidth = true;
        [SerializeField] protected bool m_ChildForceExpandHeight = true;
        [SerializeField] protected bool m_ChildControlWidth = true;
        [SerializeField] protected bool m_ChildControlHeight = true;
        [SerializeField] protected bool m_ReverseArrangement;

        public float spacing {
            get => m_Spacing;
            set => m_Spacing = value;
        }

        public bool childForceExpandWidth {
            get => m_ChildForceExpandWidth;
            set => m_ChildForceExpandWidth = value;
        }

        public bool childForceExpandHeight {
            get => m_ChildForceExpandHeight;
            set => m_ChildForceExpandHeight = value;
        }

        public bool childControlWidth {
            get => m_ChildControlWidth;
            set => m_ChildControlWidth = value;
        }

        public bool childControlHeight {
            get => m_ChildControlHeight;
            set => m_ChildControlHeight = value;
        }

        private void GetChildSizes(RectTransform child, int axis, bool controlSize, out float min, out float preferred, out float flexible) {
            if (!controlSize) {
                min = child.sizeDelta[axis];
                preferred = min;
                flexible = 0f;
            } else {
                min = LayoutUtility.GetMinSize(child, axis);
                preferred = LayoutUtility.GetPreferredSize(child, axis);
                flexible = LayoutUtility.GetFlexibleSize(child, axis);
            }
            bool forceExpand = axis == 0 ? m_ChildForceExpandWidth : m_ChildForceExpandHeight;
            if (forceExpand) {
                flexible = Math.Max(flexible, 1f);
            }
        }

        protected void CalcAlongAxis(int axis, bool isVertical) {
            float combinedPadding = axis == 0 ? padding.horizontal : padding.vertical;
            bool controlSize = axis == 0 ? m_ChildControlWidth : m_ChildControlHeight;
            float totalMin = combinedPadding;
            float totalPreferred = combinedPadding;
            float totalFlexible = 0f;
            bool alongOtherAxis = isVertical ^ (axis == 1);
            List<RectTransform> children = rectChildren;
            for (int i = 0; i < children.Count; i++) {
                GetChildSizes(children[i], axis, controlSize, out float min, out float preferred, out float flexible);
                if (alongOtherAxis) {
                    totalMin = Math.Max(min + combinedPadding, totalMin);
                    totalPreferred = Math.Max(preferred + combinedPadding, totalPreferred);
                    totalFlexible = Math.Max(flexible, totalFlexible);
                } else {
                    totalMin += min + m_Spacing;
                    totalPreferred += preferred + m_Spacing;
                    totalFlexible += flexible;
                }
            }
            if (!alongOtherAxis && children.Count > 0) {
                totalMin -= m_Spacing;
                totalPreferred -= m_Spacing;
            }
            totalPreferred = Math.Max(totalMin, totalPreferred);
            SetLayoutInputForAxis(totalMin, totalPreferred, totalFlexible, axis);
        }

        protected void SetChildrenAlongAxis(int axis, bool isVertical) {
            float size = rectTransform.rect.size[axis];
            bool controlSize = axis == 0 ? m_ChildControlWidth : m_ChildControlHeight;
            bool alongOtherAxis = isVertical ^ (axis == 1);
            List<RectTransform> children = rectChildren;
            if (m_ReverseArrangement) {
                children.Reverse();
            }
            if (alongOtherAxis) {
                float innerSize = size - (axis == 0 ? padding.horizontal : padding.vertical);
                foreach (RectTransform child in children) {
                    GetChildSizes(child, axis, controlSize, out float min, out float preferred, out float flexible);
                    float requiredSpace = Mathf.Clamp(innerSize, min, flexible > 0f ? size : preferred);
                    float startOffset = GetStartOffset(axis, requiredSpace);
                    if (controlSize) {
                        SetChildAlongAxis(child, axis, startOffset, requiredSpace);
                    } else {
                        SetChildAlongAxis(child, axis, startOffset);
                    }
                }
                return;
            }
            float pos = axis == 0 ? padding.left : padding.top;
            float itemFlexibleMultiplier = 0f;
            float surplusSpace = size - GetTotalPreferredSize(axis);
            float totalFlexible = axis == 0 ? flexibleWidth : flexibleHeight;
            if (surplusSpace > 0f) {
                if (totalFlexible == 0f) {
                    pos = GetStartOffset(axis, GetTotalPreferredSize(axis) - (axis == 0 ? padding.horizontal : padding.vertical));
                } else {
                    itemFlexibleMultiplier = surplusSpace / totalFlexible;
                }
            }
            foreach (RectTransform child in children) {
                GetChildSizes(child, axis, controlSize, out float min, out float preferred, out float flexible);
                float childSize = preferred + flexible * itemFlexibleMultiplier;
                if (controlSize) {
                    SetChildAlongAxis(child, axis, pos, childSize);
                } else {
                    SetChildAlongAxis(child, axis, pos);
                    childSize = child.sizeDelta[axis];
                }
                pos += childSize + m_Spacing;
            }
        }
    }
}
