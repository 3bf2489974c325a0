using System;
using Unity.Mathematics;

namespace Fennelia.MapGenerator
{
    /// <summary>
    /// The centre of a generated region and the player it starts with (0 for none).
    /// </summary>
    [Serializable]
    public struct RegionOrigin
    {
        public int2 point;
        public int region;
        public byte player;
    }
}
