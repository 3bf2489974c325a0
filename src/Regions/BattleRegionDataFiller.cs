/*
 * Fills battle region data one tile at a time from the facade. The map entity and the troop at a
 * tile, as seen by the current team (id -1 when there is none), are added unless their id is
 * already listed. Battle regions get no spawn points, and ClearData empties both tables.
 */
using System;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Gamestate;
using Unity.Mathematics;
using UnityEngine;

namespace SongsOfConquest.Regions {
  public class BattleRegionDataFiller : IRegionDataFiller<BattleRegionData> {
    private ICommonBattleFacade _facade;


    public BattleRegionDataFiller(ICommonBattleFacade facade) {
      _facade = facade;
    }


    /// <summary>
    /// Returns an empty array, so no region is seeded from a spawn point.
    /// </summary>
    public Vector2Int[] GetRegionSpawnPoints() {
      return Array.Empty<Vector2Int>();
    }


    public void FillData(BattleRegionData data, ITeamState team, Vector2Int[] tiles, Vector2Int position) {
      var currentTeamId = _facade.Teams.Current?.Id ?? -1;
      var entity        = _facade.MapEntities.GetAt(currentTeamId, position);
      if (entity != null && !data.Entities.ContainsKey(entity.Id)) {
        data.Entities.Add(entity.Id, new MapEntityRegionData { Entity = entity, DestroysAfterInteraction = entity.DestroysAfterInteraction() });
      }

      var troop = _facade.Troops.GetAtPoint(currentTeamId, position);
      if (troop != null && !data.Troops.ContainsKey(troop.Id)) {
        data.Troops.Add(troop.Id, troop);
      }
    }


    public void ClearData(BattleRegionData data) {
      data.Troops.Clear();
      data.Entities.Clear();
    }
  }
}
