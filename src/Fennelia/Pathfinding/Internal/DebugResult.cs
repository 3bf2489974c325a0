using System;
using Unity.Mathematics;

namespace Fennelia.Pathfinding.Internal
{
    /// <summary>
    /// Outcome of a traced search: the path found (empty if none), every tile settled with its cost
    /// from the start, and how many tiles were expanded.
    /// </summary>
    [Serializable]
    public struct DebugResult
    {
        public int2 from;
        public int2 to;
        public PathNode[] path;
        public PathNode[] visited;
        public int expandedCount;
    }
}
