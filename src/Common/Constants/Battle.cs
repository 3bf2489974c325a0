using UnityEngine;

namespace SongsOfConquest.Common.Constants
{
    public static class Battle
    {
        /// <summary>
        /// Columns (x) and rows (y) of a battle map of the default size.
        /// </summary>
        public static readonly Vector2Int DEFAULT_MAP_SIZE = new Vector2Int(12, 10);

        /// <summary>
        /// Stands for "no position" where a Vector2Int is required; it lies outside every map.
        /// </summary>
        public static readonly Vector2Int NoPosition = new Vector2Int(-1, -1);
    }
}
