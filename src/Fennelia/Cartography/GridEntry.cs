using System;
using UnityEngine;

namespace Fennelia.Cartography
{
    /// <summary>
    /// The grid overlay of one tile: how it looks and the material it is drawn with.
    /// </summary>
    [Serializable]
    public struct GridEntry
    {
        public Material material;
        public GridPoint point;
    }
}
