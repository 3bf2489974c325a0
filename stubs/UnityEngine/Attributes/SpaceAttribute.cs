// Stand-in for the game engine's UnityEngine API: inspector spacing.
using System;

namespace UnityEngine {
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Class | AttributeTargets.Struct, Inherited = true, AllowMultiple = true)]
    public class SpaceAttribute : PropertyAttribute {
        public readonly float height;

        public SpaceAttribute() {
            height = 8f;
        }
    }
}
