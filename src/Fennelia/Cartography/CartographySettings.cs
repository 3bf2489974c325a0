using System;
using Fennelia.Cartography.Effects;
using Fennelia.Cartography.Grid;
using Fennelia.Grid;
using UnityEngine;

namespace Fennelia.Cartography
{
    /// <summary>
    /// Settings of one cartography context.
    /// </summary>
    [Serializable]
    public class CartographySettings
    {
        public TranslatorType Type = TranslatorType.Square;

        public LayerSettings Terrain = new LayerSettings();
        public LayerSettings Water = new LayerSettings();
        public LayerSettings Roads = new LayerSettings();

        public GridSettings Grid = new GridSettings();

        public EffectCameraSettings Lightmap = new EffectCameraSettings();
        public EffectCameraSettings Decals = new EffectCameraSettings();

        /// <summary>
        /// Seconds between two refreshes of the terrain statistics.
        /// </summary>
        public float StatisticsUpdateInterval = 1f;

        /// <summary>
        /// A rendered layer; its texture array is rebuilt from the manifest at run time.
        /// </summary>
        [Serializable]
        public class LayerSettings
        {
            [NonSerialized] public Texture2DArray TextureArray;
        }
    }
}
