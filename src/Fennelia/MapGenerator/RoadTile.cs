using System;

namespace Fennelia.MapGenerator
{
    [Serializable]
    public struct RoadTile
    {
        public RoadType type;
    }
}
