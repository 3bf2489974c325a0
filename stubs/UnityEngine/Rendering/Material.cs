// Stand-in for the game engine's UnityEngine API: material properties kept in memory.
using System.Collections.Generic;
using UnityEngine.Internal;

namespace UnityEngine {
    public class Material : Object, ICloneableEngineObject {
        private readonly Dictionary<int, object> _properties = new Dictionary<int, object>();
        private static readonly int MainTex = Shader.PropertyToID("_MainTex");

        public Material(Shader shader) {
            this.shader = shader;
        }

        public Material(Material source) {
            shader = source.shader;
            foreach (KeyValuePair<int, object> pair in source._properties) {
                _properties[pair.Key] = pair.Value;
            }
            name = source.name;
        }

        public Shader shader { get; set; }

        public Texture mainTexture {
            // Always the _MainTex property here; Unity uses a shader property marked [MainTexture]
            // when there is one.
            get => GetTexture(MainTex);
            set => SetTexture(MainTex, value);
        }

        public void SetTexture(int nameID, Texture value) => _properties[nameID] = value;

        public Texture GetTexture(int nameID) => _properties.TryGetValue(nameID, out object v) ? v as Texture : null;

        Object ICloneableEngineObject.CloneEngineObject() => new Material(this);
    }
}
