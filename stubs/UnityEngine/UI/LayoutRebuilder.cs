// Stand-in for the game engine's UnityEngine API: runs the layout controllers of a UI hierarchy.
using System.Collections.Generic;

namespace UnityEngine.UI {
    public static class LayoutRebuilder {
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) {
            if (layoutRoot == null) {
                return;
            }
            CalculateInputs(layoutRoot, 0);
            Apply(layoutRoot, 0);
            CalculateInputs(layoutRoot, 1);
            Apply(layoutRoot, 1);
        }

        public static void MarkLayoutForRebuild(RectTransform rect) {
            ForceRebuildLayoutImmediate(rect);
        }

        private static void CalculateInputs(RectTransform rect, int axis) {
            for (int i = 0; i < rect.childCount; i++) {
                if (rect.GetChild(i) is RectTransform child && child.gameObject.activeInHierarchy) {
                    CalculateInputs(child, axis);
                }
            }
            var elements = new List<ILayoutElement>();
            rect.GetComponents(elements);
            foreach (ILayoutElement element in elements) {
                if (axis == 0) {
                    element.CalculateLayoutInputHorizontal();
                } else {
                    element.CalculateLayoutInputVertical();
                }
            }
        }

        private static void Apply(RectTransform rect, int axis) {
            var controllers = new List<ILayoutController>();
            rect.GetComponents(controllers);
            foreach (ILayoutController controller in controllers) {
                if (controller is ILayoutSelfController) {
                    Run(controller, axis);
                }
            }
            foreach (ILayoutController controller in controllers) {
                if (!(controller is ILayoutSelfController)) {
                    Run(controller, axis);
                }
            }
            for (int i = 0; i < rect.childCount; i++) {
                if (rect.GetChild(i) is RectTransform child && child.gameObject.activeInHierarchy) {
                    Apply(child, axis);
                }
            }
        }

        private static void Run(ILayoutController controller, int axis) {
            if (controller is Behaviour b && !b.isActiveAndEnabled) {
                return;
            }
            if (axis == 0) {
                controller.SetLayoutHorizontal();
            } else {
                controller.SetLayoutVertical();
            }
        }
    }
}
