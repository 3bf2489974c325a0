using System;
using Unity.Mathematics;

namespace Fennelia.Pathfinding
{
    /// <summary>
    /// One search of a batch: from, to and the cost layer to use.
    /// </summary>
    [Serializable]
    public struct PathRequest
    {
        public int2 from;
        public int2 to;
        public PathfinderCacheType cacheType;
    }
}
