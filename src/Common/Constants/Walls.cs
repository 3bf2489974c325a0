using UnityEngine;

namespace SongsOfConquest.Common.Constants
{
    /// <summary>
    /// Where the parts of a town's walls stand, relative to the town's position. The gates
    /// enclose the town: west and east give the x range, south and north the y range.
    /// </summary>
    public static class Walls
    {
        public static readonly Vector2Int NorthGateRelativePos = new Vector2Int(0, 4);
        public static readonly Vector2Int EastGateRelativePos = new Vector2Int(4, 0);
        public static readonly Vector2Int SouthGateRelativePos = new Vector2Int(0, -4);
        public static readonly Vector2Int WestGateRelativePos = new Vector2Int(-4, 0);
        public static readonly Vector2Int GarrisonRelativePos = new Vector2Int(2, 2);
    }
}
