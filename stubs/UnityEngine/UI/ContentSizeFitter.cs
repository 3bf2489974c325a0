// Stand-in for the game engine's UnityEngine API: sizes its own rect to the min or preferred layout size.
using UnityEngine.EventSystems;

namespace UnityEngine.UI {
    public class ContentSizeFitter : UIBehaviour, ILayoutSelfController {
        public enum FitMode {
            Unconstrained = 0,
            MinSize = 1,
            PreferredSize = 2
        }

        [SerializeField] protected FitMode m_HorizontalFit = FitMode.Unconstrained;
        [SerializeField] protected FitMode m_VerticalFit = FitMode.Unconstrained;

        /// <summary>
        /// Setting a fit mode only stores it here; Unity also marks the layout for rebuild.
        /// </summary>
        public FitMode horizontalFit {
            get => m_HorizontalFit;
            set => m_HorizontalFit = value;
        }

        public FitMode verticalFit {
            get => m_VerticalFit;
            set => m_VerticalFit = value;
        }

        public virtual void SetLayoutHorizontal() {
            HandleSelfFittingAlongAxis(0);
        }

        public virtual void SetLayoutVertical() {
            HandleSelfFittingAlongAxis(1);
        }

        private void HandleSelfFittingAlongAxis(int axis) {
            FitMode fitting = axis == 0 ? m_HorizontalFit : m_VerticalFit;
            var rect = transform as RectTransform;
            if (fitting == FitMode.Unconstrained || rect == null) {
                return;
            }
            float size = fitting == FitMode.MinSize ? LayoutUtility.GetMinSize(rect, axis) : LayoutUtility.GetPreferredSize(rect, axis);
            rect.SetSizeWithCurrentAnchors((RectTransform.Axis)axis, size);
        }
    }
}
