/*
 * Extends ContentSizeFitter so that, after the base class sizes an axis, the size on each fitted
 * axis is raised once more, in edit mode as well as play mode. Axes set to Unconstrained are left
 * as the base class set them.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SongsOfConquest.Client.UI
{
    [ExecuteInEditMode]
    public class ContentSizeFitterEven : ContentSizeFitter
    {
        [System.NonSerialized] private RectTransform m_Rect;

        private RectTransform rectTransform
        {
            get
            {
                if (m_Rect == null)
                {
                    m_Rect = GetComponent<RectTransform>();
                }

                return m_Rect;
            }
        }

        public override void SetLayoutHorizontal()
        {
            base.SetLayoutHorizontal();
            HandleSelfFittingAlongAxis(0);
        }

        public override void SetLayoutVertical()
        {
            base.SetLayoutVertical();
            HandleSelfFittingAlongAxis(1);
        }

        private void HandleSelfFittingAlongAxis(int axis)
        {
            var fitting = (axis == 0 ? horizontalFit : verticalFit);
            if (fitting == FitMode.Unconstrained)
            {
                return;
            }

            float size = axis == 0 ? rectTransform.sizeDelta.x : rectTransform.sizeDelta.y;
            // For whole-number sizes this gives the next even number above: 101 becomes 101 + (2 -
            // 1) = 102, and 100 becomes 100 + 2 = 102.
            float newSize = Mathf.Floor(size) + (2 - (size % 2));
            rectTransform.SetSizeWithCurrentAnchors((RectTransform.Axis) axis, newSize);
        }
    }
}
