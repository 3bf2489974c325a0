/*
 * Serializable, data-only options for a grid tint, with the color defaulting to black and color
 * override allowed.
 */
using SongsOfConquest.Client.Grid.Rendering;
using Fennelia.Cartography;
using UnityEngine;

namespace SongsOfConquest.Client.Grid
{
    [System.Serializable]
    public class GridTintSettings
    {
        public bool enabled;
        public GridTintType type;
        public Color color = Color.black;
        public bool allowColorOverride = true;
    }
}
