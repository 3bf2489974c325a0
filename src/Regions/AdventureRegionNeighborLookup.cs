/*
 * Returns the grid tiles around a position, either the four orthogonal ones or all eight, by
 * adding fixed offsets.
 */
using UnityEngine;

namespace SongsOfConquest.Regions
{
    public class AdventureRegionNeighborLookup : IRegionNeighborLookup
    {
        /// <summary>
        /// Offsets for left, right, up and down, in that order.
        /// </summary>
        private Vector2Int[] _noDiagonals = new Vector2Int[]
        {
            new Vector2Int(-1, 0), 
            new Vector2Int(1, 0), 
            new Vector2Int(0, 1),
            new Vector2Int(0, -1)
        };

        /// <summary>
        /// All eight surrounding offsets, row by row from y+1 down to y-1, so the four orthogonal
        /// offsets are included too.
        /// </summary>
        private Vector2Int[] _diagonals = new Vector2Int[]
        {
            new Vector2Int(-1, 1), new Vector2Int(0, 1), new Vector2Int(1, 1),
            new Vector2Int(-1, 0), new Vector2Int(1, 0),
            new Vector2Int(-1, -1), new Vector2Int(0, -1), new Vector2Int(1, -1)
        };

        /// <summary>
        /// Each call allocates a new array of 4 or 8 positions. There is no bounds check, so
        /// results can lie off the map: (0,0) yields (-1,0).
        /// </summary>
        public Vector2Int[] GetNeighbors(Vector2Int position, bool includeDiagonals)
        {
            if (includeDiagonals)
            {
                Vector2Int[] neighbors = new Vector2Int[_diagonals.Length];
                
                for (int i = 0; i < neighbors.Length; i++)
                {
                    neighbors[i] = position + _diagonals[i];
                }
                
                return neighbors;
            }
            else
            {
                Vector2Int[] neighbors = new Vector2Int[_noDiagonals.Length];
                
                for (int i = 0; i < neighbors.Length; i++)
                {
                    neighbors[i] = position + _noDiagonals[i];
                }
                
                return neighbors;
            }
        }
    }
}
