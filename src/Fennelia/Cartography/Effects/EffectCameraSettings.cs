using System;
using UnityEngine;

namespace Fennelia.Cartography.Effects
{
    /// <summary>
    /// An effect camera that renders map-wide data (light or decals) into a texture that shaders
    /// read through a global property.
    /// </summary>
    [Serializable]
    public class EffectCameraSettings
    {
        public bool Enabled = true;
        public int Layer;
        public Color BackgroundColor = Color.black;
        /// <summary>
        /// Texture resolution at the Low quality; each higher quality doubles it.
        /// </summary>
        public int BaseResolution = 256;
    }
}
