/*
 * Fills and clears per-region T data for a team from tiles and a position, and supplies region
 * spawn points.
 */
using SongsOfConquest.Common.Gamestate;
using UnityEngine;

#nullable enable

namespace SongsOfConquest.Regions
{
    public interface IRegionDataFiller<T> where T : new()
    {
        Vector2Int[] GetRegionSpawnPoints();
        void FillData(T data, ITeamState team, Vector2Int[] tiles, Vector2Int position);
        void ClearData(T data);
    }
}
