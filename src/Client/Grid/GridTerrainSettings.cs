/*
 * Serializable, data-only options for drawing a grid over terrain, covering its shape, look,
 * scaling, placement and material; it holds no logic, and its initializers give a disabled, white,
 * rectangle grid at unit scale and unit alpha modifier.
 */
using SongsOfConquest.Client.Grid.Rendering;
using Fennelia.Cartography;
using UnityEngine;

namespace SongsOfConquest.Client.Grid
{
    [System.Serializable]
    public class GridTerrainSettings
    {
        public bool enabled;
        public GridType type = GridType.Rectangle;
        public Color color = Color.white;
        public ElevationRestriction restriction;
        public GridBlend blend;
        public float scale = 1f;
        public float secondaryScale = 1f;
        public float alphaModifier = 1f;
        public GridTerrainType fillType;
        public bool allowColorOverride = true;
        public float groundOffset;
        public Material material;
    }
}
