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
        }

        public static class Adventure
        {
            public static readonly Color SelectionAndPathActiveColor = Common.Constants.Adventure.SelectionAndPathActiveColor;
            public static readonly Color SelectionAndPathInactiveColor = Common.Constants.Adventure.SelectionAndPathInactiveColor;
        }
    }
}
