/*
 * Keeps battle regions in step with entity and troop events. Tiles are queued during the frame,
 * and regions at those tiles are rebuilt in LateTick. The queue is a list, so a tile can be queued
 * twice. It is emptied every frame even when no battle is active, which drops those tiles.
 * Replacing the map rebuilds the whole map at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Map;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Regions {
  public class BattleRegionUpdater : IInitializable, IDisposable, ILateTickable {
    private IRegionManager<BattleRegionData> _regionManager;
    private ICommonBattleFacade              _facade;

    private List<Vector2Int> _positionsToRebuild = new List<Vector2Int>();


    public BattleRegionUpdater(IRegionManager<BattleRegionData> regionManager, ICommonBattleFacade facade) {
      _regionManager = regionManager;
      _facade        = facade;
    }


    public void Initialize() {
      _facade.Commands.OnMapEntityCreated   += HandleMapEntityCreated;
      _facade.Commands.OnMapEntityDestroyed += HandleMapEntityDestroyed;

      _facade.Commands.OnMoved              += HandleTroopMoved;
      _facade.Level.OnPathfinderCacheReady  += HandleMapReplaced;
    }


    private void HandleMapReplaced() {
      _regionManager.Rebuild(_facade.Level.GetMap().Metadata.Size);
    }


    public void Dispose() {
      _facade.Commands.OnMapEntityCreated   -= HandleMapEntityCreated;
      _facade.Commands.OnMapEntityDestroyed -= HandleMapEntityDestroyed;

      _facade.Commands.OnMoved              -= HandleTroopMoved;
      _facade.Level.OnPathfinderCacheReady  -= HandleMapReplaced;
    }


    private void HandleMapEntityDestroyed(int entityId) {
      RemoveMapEntityFromRegions(entityId);
    }


    /// <summary>
    /// Queues only the start and end tiles of the path. The path must be non-empty, because First
    /// and Last throw InvalidOperationException on an empty list.
    /// </summary>
    private void HandleTroopMoved(IBattleTroopState troop, List<Vector2Int> path, int movesLeft) {
      _positionsToRebuild.Add(path.First());
      _positionsToRebuild.Add(path.Last());
    }


    private void HandleMapEntityCreated(int mapEntityId) {
      var mapEntity = _facade.MapEntities.Get(mapEntityId);
      if (mapEntity != null && mapEntity.TryGetComponent<ILocationComponent>(out var locationComponent)) {
        _positionsToRebuild.AddRange(locationComponent.CalculatedBlockingPoints);
      }
    }


    /// <summary>
    /// The entity's entry is left in place. Each region listing the entity is queued by its first
    /// tile for a rebuild in LateTick.
    /// </summary>
    private void RemoveMapEntityFromRegions(int mapEntityId) {
      foreach (var region in _regionManager.Data.All.Values) {
        if (region.Data.Entities.TryGetValue(mapEntityId, out var entity)) {
          _positionsToRebuild.Add(region.Tiles[0]);
        }
      }
    }


    public void LateTick() {
      if (_positionsToRebuild.Count > 0 && _facade.IsBattleActive) {
        _regionManager.RebuildAtPositions(_positionsToRebuild);
      }

      _positionsToRebuild.Clear();
    }
  }
}
