// Stand-in for the game engine's UnityEngine API: per-renderer material overrides kept in memory.
using System.Collections.Generic;

namespace UnityEngine {
    public sealed class MaterialPropertyBlock {
        private readonly Dictionary<int, object> _values = new Dictionary<int, object>();

        internal void CopyFrom(MaterialPropertyBlock other) {
            _values.Clear();
            foreach (KeyValuePair<int, object> pair in other._values) {
                _values[pair.Key] = pair.Value;
            }
        }
    }
}
