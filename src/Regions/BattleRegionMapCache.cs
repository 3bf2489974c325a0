/*
 * Answers the region builder's tile questions for battles using the battle facade. A tile is
 * usable when the current team can walk it and it has no water. A step is allowed when the
 * elevation changes by at most one. Battle maps have no region doors. With no current team, the id
 * -1 is used.
 */
using System.Collections.Generic;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Map;
using Unity.Mathematics;
using UnityEngine;

namespace SongsOfConquest.Regions {
  public class BattleRegionMapCache : IRegionMapCache {
    private static readonly HashSet<Door> NoDoors = new HashSet<Door>();

    private ICommonBattleFacade _facade;


    public BattleRegionMapCache(ICommonBattleFacade facade) {
      _facade = facade;
    }


    /// <summary>
    /// Never reports a door, so no tile acts as a region boundary door.
    /// </summary>
    public bool IsRegionDoorPosition(Vector2Int position, out DoorType type) {
      type = DoorType.None;
      return false;
    }


    public bool IsValidStartPosition(Vector2Int position) {
      if (!IsValidPosition(position)) {
        return false;
      }

      return true;
    }


    public bool IsValidPosition(Vector2Int position) {
      var teamId = _facade.Teams.Current?.Id ?? -1;
      if (!_facade.Level.IsWalkable(teamId, position)) {
        return false;
      }

      if (((IMap)_facade.Level).GetWater(position) != 0) {
        return false;
      }

      return true;
    }


    public bool IsReachable(Vector2Int previousPosition, Vector2Int newPosition) {
      if (!IsValidPosition(newPosition)) {
        return false;
      }

      if (!HasAcceptableElevationDifference(previousPosition, newPosition)) {
        return false;
      }

      return true;
    }


    public bool IsInteractable(Vector2Int previousPosition, Vector2Int newPosition) {
      return HasAcceptableElevationDifference(previousPosition, newPosition);
    }


    /// <summary>
    /// Example: a step from elevation 2 to 3, or from 3 to 2, passes; a step from 2 to 4 fails.
    /// </summary>
    public bool HasAcceptableElevationDifference(Vector2Int previousPosition, Vector2Int newPosition) {
      var prevElevation = _facade.Level.GetElevation(previousPosition);
      var elevation     = _facade.Level.GetElevation(newPosition);
      if (Mathf.Abs(prevElevation - elevation) > 1) {
        return false;
      }

      return true;
    }


    /// <summary>
    /// Always returns the same shared empty set with an invalid door, so anything added to it would
    /// be seen by every later caller.
    /// </summary>
    public HashSet<Door> GetDoors(HashSet<Vector2Int> traversableTiles, out Door door) {
      door = Door.Invalid;
      return NoDoors;
    }
  }
}
