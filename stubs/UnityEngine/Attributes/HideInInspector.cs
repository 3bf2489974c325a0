// Stand-in for the game engine's UnityEngine API: hides a field from the inspector.
using System;

namespace UnityEngine {
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute {
    }
}
