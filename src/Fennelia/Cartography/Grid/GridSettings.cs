using System;

namespace Fennelia.Cartography.Grid
{
    /// <summary>
    /// Settings of the grid overlay drawn on the terrain.
    /// </summary>
    [Serializable]
    public class GridSettings
    {
        public bool Enabled = true;
    }
}
