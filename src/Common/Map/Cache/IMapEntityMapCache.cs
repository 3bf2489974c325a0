/*
 * Tile lookup for map entities, giving a float per position plus a team-specific value through
 * GetForTeam. Entities are added whole and removed by id. Point queries report occupancy, the
 * owning id, interaction points and whether the entity is destroyed after interaction.
 * GetDirtyPoints fills a caller-owned list.
 */
using System.Collections.Generic;
using Fennelia.Cartography;
using UnityEngine;

#nullable enable

namespace SongsOfConquest.Common.Map.Cache
{
    public interface IMapEntityMapCache : IResetableCache, IMapPositionCacheItem<float>
    {
        float GetForTeam(Vector2Int position, int teamId);
        void AddMapEntity(SongsOfConquest.Common.Entities.IMapEntity mapEntity);
        void RemoveMapEntity(int mapEntityId);
        bool IsInteractionPoint(Vector2Int point);
        int GetIdAt(Vector2Int point);
        Vector2Int[] GetInteractionPoints(int mapEntityId);
        bool HasAt(Vector2Int point);
        bool DestroysAfterInteraction(Vector2Int point);
        void GetDirtyPoints(List<Vector2Int> outPoints);
        void SetPointAsDirty(Vector2Int point);
        void SetPointsAsDirty(IEnumerable<Vector2Int> points);
        void ClearDirtyPoints();
    }
}
