using System;
using Unity.Mathematics;

namespace Fennelia.Pathfinding
{
    /// <summary>
    /// One step of a path or one reachable tile: the map point and the cost spent to get there from
    /// the start (cumulative, so the start node costs 0).
    /// </summary>
    [Serializable]
    public struct PathNode
    {
        public int2 point;
        public float travelCost;

        public PathNode(int2 point, float travelCost)
        {
            this.point = point;
            this.travelCost = travelCost;
        }

        /// <summary>
        /// The cumulative cost rounded down to whole movement points; infinity stays infinity.
        /// </summary>
        public float flooredTravelCost => float.IsInfinity(travelCost) || float.IsNaN(travelCost)
            ? travelCost
            : (float)Math.Floor(travelCost);

        public override string ToString() => $"({point.x}, {point.y}) cost {travelCost}";
    }
}
