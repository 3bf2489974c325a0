using System;
using Fennelia.Pathfinding.Cost;

namespace Fennelia.Pathfinding
{
    /// <summary>
    /// What the pathfinder knows about one tile: the cost of entering it (infinity when blocked),
    /// its elevation and whether a unit may stop there.
    /// </summary>
    [Serializable]
    public struct CachePoint
    {
        public float travelCost;
        public sbyte elevation;
        public bool canEndMoveAt;

        public bool IsPassable => StepCost.IsPassable(travelCost);
    }
}
