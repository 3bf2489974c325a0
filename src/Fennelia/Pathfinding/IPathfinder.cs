using System.Collections.Generic;
using Fennelia.Pathfinding.Internal;
using Unity.Mathematics;

namespace Fennelia.Pathfinding
{
    /// <summary>
    /// Cheapest-path searches over a team's tile costs.
    /// </summary>
    public interface IPathfinder
    {
        /// <summary>
        /// Every tile reachable from the point for at most the given cost, start included, in order
        /// of increasing cost.
        /// </summary>
        IEnumerable<PathNode> PointsInReach(int teamId, int2 point, float reach, PathfinderCacheType cacheType);

        /// <summary>
        /// The cheapest path from start to destination, both included, with cumulative costs; empty
        /// when the destination can't be reached.
        /// </summary>
        IEnumerable<PathNode> PointsInPath(int teamId, int2 from, int2 to, PathfinderCacheType cacheType);

        /// <summary>
        /// One path for each request, in request order.
        /// </summary>
        List<IEnumerable<PathNode>> PointsInPath(int teamId, PathRequest[] requests);

        /// <summary>
        /// The path plus every tile the search settled, for inspecting a search.
        /// </summary>
        DebugResult PointsInPathDebug(int teamId, int2 from, int2 to);
    }
}
