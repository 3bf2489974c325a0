// Stand-in for the game engine's UnityEngine API: reference serialization marker.
using System;

namespace UnityEngine {
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeReference : Attribute {
    }
}
