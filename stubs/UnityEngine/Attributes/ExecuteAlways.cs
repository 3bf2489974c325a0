// Stand-in for the game engine's UnityEngine API: runs a behaviour in the editor.
using System;

namespace UnityEngine {
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExecuteAlways : Attribute {
    }
}
