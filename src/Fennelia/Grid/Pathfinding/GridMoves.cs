using Unity.Mathematics;

namespace Fennelia.Grid.Pathfinding
{
    /// <summary>
    /// Shape of a single move between neighbouring tiles.
    /// </summary>
    public static class GridMoves
    {
        /// <summary>
        /// A corner-to-corner move on a square grid; hex grids have none.
        /// </summary>
        public static bool IsDiagonal(Translator translator, int2 from, int2 to)
        {
            return !translator.IsHex && from.x != to.x && from.y != to.y;
        }

        /// <summary>
        /// The two tiles a diagonal move passes between.
        /// </summary>
        public static (int2 a, int2 b) GetCornerTiles(int2 from, int2 to)
        {
            return (new int2(to.x, from.y), new int2(from.x, to.y));
        }
    }
}
