// Stand-in for the game engine's UnityEngine API: old serialized field name.
using System;

namespace UnityEngine.Serialization {
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true, Inherited = false)]
    public class FormerlySerializedAsAttribute : Attribute {
        private readonly string _oldName;

        public FormerlySerializedAsAttribute(string oldName) {
            _oldName = oldName;
        }
    }
}
