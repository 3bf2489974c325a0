using System;

namespace Fennelia.Cartography
{
    /// <summary>
    /// Tile counts over the rendered map: per type and theme, per decoration and theme, and per
    /// custom type. Percentages are shares of all counted tiles; indices outside the tables give 0.
    /// </summary>
    public class ChunkStatistics
    {
        /// <summary>
        /// Indexed [type, theme].
        /// </summary>
        public int[,] TypeCounts = new int[0, 0];

        /// <summary>
        /// Indexed [decoration, theme].
        /// </summary>
        public int[,] DecorationCounts = new int[0, 0];

        public int[] CustomTypeCounts = Array.Empty<int>();

        public int TileCount;

        public float GetTypePercent(int theme, int type) => Percent(TypeCounts, type, theme);

        public float GetDecorationPercent(int theme, int decoration) => Percent(DecorationCounts, decoration, theme);

        public float GetCustomTypePercent(int customType)
        {
            if (TileCount <= 0 || customType < 0 || customType >= CustomTypeCounts.Length)
            {
                return 0f;
            }

            return (float)CustomTypeCounts[customType] / TileCount;
        }

        private float Percent(int[,] table, int row, int theme)
        {
            if (TileCount <= 0 || row < 0 || theme < 0 || row >= table.GetLength(0) || theme >= table.GetLength(1))
            {
                return 0f;
            }

            return (float)table[row, theme] / TileCount;
        }
    }
}
