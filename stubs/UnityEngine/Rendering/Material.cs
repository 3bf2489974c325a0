// Stand-in for the game engine's UnityEngine API: material properties kept in memory.
using System.Collections.Generic;
using UnityEngine.Internal;

namespace UnityEngine {
    public class Material : Object, ICloneableEngineObject {
        private readonly Dictionary<int, object> _properties = new Dictionary<int, object>();
        private static readonly int MainTex = Shader.PropertyToID("_MainTex");
        private static readonly int ColorId = Shader.PropertyToID("_Color");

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
            get => GetTexture(MainTex);
            set => SetTexture(MainTex, value);
        }

        public Color color {
            get => GetColor(ColorId);
            set => SetColor(ColorId, value);
        }

        public void SetFloat(int nameID, float value) => _properties[nameID] = value;

        public void SetFloat(string name, float value) => SetFloat(Shader.PropertyToID(name), value);

        public float GetFloat(int nameID) => _properties.TryGetValue(nameID, out object v) && v is float f ? f : 0f;

        public float GetFloat(string name) => GetFloat(Shader.PropertyToID(name));

        public void SetInt(int nameID, int value) => _properties[nameID] = (float)value;

        public void SetInt(string name, int value) => SetInt(Shader.PropertyToID(name), value);

        public int GetInt(int nameID) => (int)GetFloat(nameID);

        public void SetColor(int nameID, Color value) => _properties[nameID] = value;

        public void SetColor(string name, Color value) => SetColor(Shader.PropertyToID(name), value);

        public Color GetColor(int nameID) => _properties.TryGetValue(nameID, out object v) && v is Color c ? c : Color.white;

        public Color GetColor(string name) => GetColor(Shader.PropertyToID(name));

        public void SetTexture(int nameID, Texture value) => _properties[nameID] = value;

        public void SetTexture(string name, Texture value) => SetTexture(Shader.PropertyToID(name), value);

        public Texture GetTexture(int nameID) => _properties.TryGetValue(nameID, out object v) ? v as Texture : null;

        public Texture GetTexture(string name) => GetTexture(Shader.PropertyToID(name));

        Object ICloneableEngineObject.CloneEngineObject() => new Material(this);
    }
}
