using System;

namespace Fennelia.MapGenerator
{
    [Serializable]
    public struct RoadTile
    {
        /// <summary>
        /// null off every path, None on a path without a road.
        /// </summary>
        public RoadType? type;
    }
}
