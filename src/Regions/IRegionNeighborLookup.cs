/*
 * Neighbouring tiles of a position, optionally including diagonals.
 */
using UnityEngine;

#nullable enable

namespace SongsOfConquest.Regions
{
    public interface IRegionNeighborLookup
    {
        Vector2Int[] GetNeighbors(Vector2Int position, bool includeDiagonals);
    }
}
