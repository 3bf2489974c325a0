// Stand-in for the game engine's UnityEngine API: base of renderers; holds materials and sorting, draws nothing.
using System;
using UnityEngine.Rendering;

namespace UnityEngine {
    /// <summary>
    /// Its bounds scale the local box by the absolute lossy scale and ignore rotation, so a rotated
    /// object can get a smaller box than Unity's world-aligned one.
    /// </summary>
    public class Renderer : Component {
        private bool _enabled = true;
        private Material[] _sharedMaterials = Array.Empty<Material>();
        private bool _ownsMaterials;

        public bool enabled {
            get => _enabled;
            set => _enabled = value;
        }

        public int sortingOrder { get; set; }

        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;

        public virtual Bounds bounds {
            get {
                Transform t = transform;
                Bounds local = LocalBounds;
                Vector3 scale = t.lossyScale;
                Vector3 size = Vector3.Scale(local.size, new Vector3(Math.Abs(scale.x), Math.Abs(scale.y), Math.Abs(scale.z)));
                return new Bounds(t.TransformPoint(local.center), size);
            }
        }

        internal virtual Bounds LocalBounds => new Bounds(Vector3.zero, Vector3.zero);

        // Like the engine, reading 'material' gives this renderer its own copy.
        public Material material {
            get {
                EnsureOwnMaterials();
                return _sharedMaterials.Length > 0 ? _sharedMaterials[0] : null;
            }
            set {
                _sharedMaterials = new[] { value };
                _ownsMaterials = true;
            }
        }

        private void EnsureOwnMaterials() {
            if (_ownsMaterials) {
                return;
            }
            for (int i = 0; i < _sharedMaterials.Length; i++) {
                if ((object)_sharedMaterials[i] != null) {
                    _sharedMaterials[i] = new Material(_sharedMaterials[i]);
                }
            }
            _ownsMaterials = true;
        }
    }
}
