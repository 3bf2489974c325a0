using UnityEngine;

namespace SongsOfConquest
{
    /// <summary>
    /// The shared constants for code outside the Common namespace; each value is the one of the
    /// same name in the Common.Constants namespace.
    /// </summary>
    public static class Constants
    {
        public static class Battle
        {
            public static readonly Vector2Int DEFAULT_MAP_SIZE = Common.Constants.Battle.DEFAULT_MAP_SIZE;
            public static readonly Vector2Int NoPosition = Common.Constants.Battle.NoPosition;
        }

        public static class Adventure
        {
            public static readonly Color SelectionAndPathActiveColor = Common.Constants.Adventure.SelectionAndPathActiveColor;
            public static readonly Color SelectionAndPathInactiveColor = Common.Constants.Adventure.SelectionAndPathInactiveColor;
        }

        public static class Walls
        {
            public static readonly Vector2Int NorthGateRelativePos = Common.Constants.Walls.NorthGateRelativePos;
            public static readonly Vector2Int EastGateRelativePos = Common.Constants.Walls.EastGateRelativePos;
            public static readonly Vector2Int SouthGateRelativePos = Common.Constants.Walls.SouthGateRelativePos;
            public static readonly Vector2Int WestGateRelativePos = Common.Constants.Walls.WestGateRelativePos;
            public static readonly Vector2Int GarrisonRelativePos = Common.Constants.Walls.GarrisonRelativePos;
        }

        public static class Bacterias
        {
            public static class Tags
            {
                public const BacteriaTypes TowerAllParry = Common.Constants.Bacterias.Tags.TowerAllParry;
            }
        }
    }
}
