// Stand-in for the game engine's UnityEngine API: inspector tooltip.
using System;

namespace UnityEngine {
    [AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
    public class TooltipAttribute : PropertyAttribute {
        public readonly string tooltip;

        public TooltipAttribute(string tooltip) {
            this.tooltip = tooltip;
        }
    }
}
