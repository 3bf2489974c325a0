// Stand-in for the game engine's UnityEngine API: per-renderer material overrides kept in memory.
using System.Collections.Generic;

namespace UnityEngine {
    public sealed class MaterialPropertyBlock {
        private readonly Dictionary<int, object> _values = new Dictionary<int, object>();

        public bool isEmpty => _values.Count == 0;

        public void Clear() => _values.Clear();

        public void SetFloat(int nameID, float value) => _values[nameID] = value;

        public void SetFloat(string name, float value) => SetFloat(Shader.PropertyToID(name), value);

        public float GetFloat(int nameID) => _values.TryGetValue(nameID, out object v) && v is float f ? f : 0f;

        public void SetColor(int nameID, Color value) => _values[nameID] = value;

        public void SetColor(string name, Color value) => SetColor(Shader.PropertyToID(name), value);

        public Color GetColor(int nameID) => _values.TryGetValue(nameID, out object v) && v is Color c ? c : default;

        internal void CopyFrom(MaterialPropertyBlock other) {
            _values.Clear();
            foreach (KeyValuePair<int, object> pair in other._values) {
                _values[pair.Key] = pair.Value;
            }
        }
    }
}
