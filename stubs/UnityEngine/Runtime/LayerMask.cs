// Stand-in for the game engine's UnityEngine API: layer bit masks and the layer name table.
using System;

namespace UnityEngine {
    [Serializable]
    public struct LayerMask {
        private static readonly string[] _names = {
            "Default", "TransparentFX", "Ignore Raycast", string.Empty, "Water", "UI", string.Empty, string.Empty,
            "Decals", "Lightmap", "LightmapGround"
        };

        [SerializeField] private int m_Mask;

        public static int NameToLayer(string layerName) {
            for (int i = 0; i < _names.Length; i++) {
                if (!string.IsNullOrEmpty(_names[i]) && _names[i] == layerName) {
                    return i;
                }
            }
            return -1;
        }
    }
}
