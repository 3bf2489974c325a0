using System;
using UnityEngine;

namespace Fennelia.Cartography.Grid
{
    /// <summary>
    /// Settings of the grid overlay drawn on the terrain.
    /// </summary>
    [Serializable]
    public class GridSettings
    {
        public bool Enabled = true;
        public Material Material;
        /// <summary>
        /// Height above the ground at which overlay tiles sit.
        /// </summary>
        public float GroundOffset = 0.01f;
    }
}
