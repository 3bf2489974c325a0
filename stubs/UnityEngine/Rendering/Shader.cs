// Stand-in for the game engine's UnityEngine API: shader handle and global shader properties.
using System.Collections.Generic;

namespace UnityEngine {
    /// <summary>
    /// Find returns a Shader for any name; Unity returns null for an unknown one.
    /// </summary>
    public sealed class Shader : Object {
        private static readonly Dictionary<string, int> _ids = new Dictionary<string, int>();
        private static readonly Dictionary<int, float> _globalFloats = new Dictionary<int, float>();

        public static int PropertyToID(string name) {
            lock (_ids) {
                if (!_ids.TryGetValue(name, out int id)) {
                    id = _ids.Count + 1;
                    _ids[name] = id;
                }
                return id;
            }
        }

        public static Shader Find(string name) => new Shader { name = name };

        public static void SetGlobalFloat(int nameID, float value) {
            _globalFloats[nameID] = value;
        }
    }
}
