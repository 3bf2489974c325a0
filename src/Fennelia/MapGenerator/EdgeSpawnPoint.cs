using System;
using Unity.Mathematics;

namespace Fennelia.MapGenerator
{
    /// <summary>
    /// A tile to cover with obstacles, and what kind of edge it lies on.
    /// </summary>
    [Serializable]
    public struct EdgeSpawnPoint
    {
        public int2 point;
        public RegionLocation type;
    }
}
