// Stand-in for the game engine's UnityEngine API: field serialization marker.
using System;

namespace UnityEngine {
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute {
    }
}
