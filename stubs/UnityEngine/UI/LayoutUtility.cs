// Stand-in for the game engine's UnityEngine API: reads layout sizes from the ILayoutElements on a rect.
using System;
using System.Collections.Generic;

namespace UnityEngine.UI {
    /// <summary>
    /// Unity's class also has flexible-size getters and a GetLayoutProperty overload that reports
    /// the winning element; neither is in this stub.
    /// </summary>
    public static class LayoutUtility {
        public static float GetMinSize(RectTransform rect, int axis) => axis == 0 ? GetMinWidth(rect) : GetMinHeight(rect);

        public static float GetPreferredSize(RectTransform rect, int axis) => axis == 0 ? GetPreferredWidth(rect) : GetPreferredHeight(rect);

        public static float GetMinWidth(RectTransform rect) => GetLayoutProperty(rect, e => e.minWidth, 0f);

        public static float GetMinHeight(RectTransform rect) => GetLayoutProperty(rect, e => e.minHeight, 0f);

        public static float GetPreferredWidth(RectTransform rect) =>
            Math.Max(GetLayoutProperty(rect, e => e.minWidth, 0f), GetLayoutProperty(rect, e => e.preferredWidth, 0f));

        public static float GetPreferredHeight(RectTransform rect) =>
            Math.Max(GetLayoutProperty(rect, e => e.minHeight, 0f), GetLayoutProperty(rect, e => e.preferredHeight, 0f));

        // The highest-priority element that sets the property (value >= 0) wins; equal priorities take the largest value.
        public static float GetLayoutProperty(RectTransform rect, Func<ILayoutElement, float> property, float defaultValue) {
            if (rect == null) {
                return 0f;
            }
            float result = defaultValue;
            int bestPriority = int.MinValue;
            var elements = new List<ILayoutElement>();
            rect.GetComponents(elements);
            foreach (ILayoutElement element in elements) {
                if (element is Behaviour b && !b.isActiveAndEnabled) {
                    continue;
                }
                float value = property(element);
                if (value < 0f) {
                    continue;
                }
                if (element.layoutPriority > bestPriority) {
                    result = value;
                    bestPriority = element.layoutPriority;
                } else if (element.layoutPriority == bestPriority && value > result) {
                    result = value;
                }
            }
            return result;
        }
    }
}
