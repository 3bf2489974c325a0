/*
 * Region rules per tile: door detection with its DoorType, valid start positions, reachability and
 * interactability of a step between two positions, and collecting doors around a set of
 * traversable tiles.
 */
using System.Collections.Generic;
using SongsOfConquest.Common.Map;
using UnityEngine;

#nullable enable
namespace SongsOfConquest.Regions
{
    public interface IRegionMapCache
    {
        bool IsRegionDoorPosition(Vector2Int position, out DoorType doorType);
        bool IsValidStartPosition(Vector2Int position);
        bool IsReachable(Vector2Int previousPosition, Vector2Int newPosition);
        bool IsInteractable(Vector2Int previousPosition, Vector2Int newPosition);
        HashSet<Door> GetDoors(HashSet<Vector2Int> traversableTiles, out Door door);
    }
}
