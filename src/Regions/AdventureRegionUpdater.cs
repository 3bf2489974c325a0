/*
 * Keeps adventure-map regions in step with game events. Handlers subscribed in Initialize either
 * refill a region's data at once or add tiles to a pending set, and LateTick rebuilds regions at
 * all pending tiles once per frame, then clears the set. A full map replacement drops pending
 * tiles and rebuilds the whole map. Commanders affect every region touched by the 3x3 block around
 * their position, and each new turn refills those regions. Nothing is rebuilt until the facade
 * reports the game as started.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Events;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using Unity.Mathematics;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Regions {
  public class AdventureRegionUpdater : IInitializable, IDisposable, ILateTickable {
    private IRegionManager<AdventureRegionData> _regionManager;
    private readonly IStampApplier               _stampApplier;
    private ICommonAdventureFacade               _facade;


    #region Properties

    /// <summary>
    /// Tiles queued for rebuild. It is a set, so repeated events on one tile cause one rebuild.
    /// LateTick and HandleMapReplaced empty it.
    /// </summary>
    private HashSet<Vector2Int> _positionsToRebuild = new HashSet<Vector2Int>();

    /// <summary>
    /// Offsets of a commander's 3x3 zone, centre included: a commander at (5,5) touches the nine
    /// tiles from (4,4) to (6,6).
    /// </summary>
    private Vector2Int[] _commanderZoneOfControl = new[] {
                                                         new Vector2Int(-1, 1), new Vector2Int(0, 1), new Vector2Int(1, 1),
                                                         new Vector2Int(-1, 0), new Vector2Int(0, 0), new Vector2Int(1, 0),
                                                         new Vector2Int(-1, -1), new Vector2Int(0, -1), new Vector2Int(1, -1)
                                                       };

    #endregion


    [Inject]
    public AdventureRegionUpdater(IRegionManager<AdventureRegionData> regionManager, ICommonAdventureFacade facade, IStampApplier stampApplier) {
      _regionManager = regionManager;
      _facade        = facade;
      _stampApplier  = stampApplier;
    }


    /// <summary>
    /// Zenject calls this after construction. OnMapEntityEnabled shares the created handler, so an
    /// enabled entity queues its blocking points just like a new one.
    /// </summary>
    public void Initialize() {
      _facade.Commands.OnCommanderMoved             += HandleCommanderMoved;
      _facade.Commands.OnCommanderTeleported        += HandleCommanderTeleported;
      _facade.Commands.OnCommanderRemoved           += HandleCommanderKilled;
      _facade.Commands.OnCommanderAdded             += HandleCommanderAdded;
      _facade.Commands.OnCommanderInternalStateChanged += HandleCommanderInternalStateChanged;

      _facade.Commands.OnMapEntityCreated   += HandleMapEntityCreated;
      _facade.Commands.OnMapEntityEnabled   += HandleMapEntityCreated;
      _facade.Commands.OnMapEntityDestroyed += HandleMapEntityDestroyed;
      _facade.Commands.OnMapEntityDisabled  += HandleMapEntityDisabled;

      _stampApplier.OnApplied              += HandleStampApplied;
      _facade.Level.OnPathfinderCacheReady += HandleMapReplaced;
      _facade.Commands.OnNewTurn           += HandleNewTurn;
    }


    /// <summary>
    /// Unsubscribes every handler that Initialize added, so a disposed updater gets no more events.
    /// </summary>
    public void Dispose() {
      _facade.Commands.OnCommanderAdded             -= HandleCommanderAdded;
      _facade.Commands.OnCommanderTeleported        -= HandleCommanderTeleported;
      _facade.Commands.OnCommanderMoved             -= HandleCommanderMoved;
      _facade.Commands.OnCommanderRemoved           -= HandleCommanderKilled;
      _facade.Commands.OnCommanderInternalStateChanged -= HandleCommanderInternalStateChanged;

      _facade.Commands.OnMapEntityCreated   -= HandleMapEntityCreated;
      _facade.Commands.OnMapEntityEnabled   -= HandleMapEntityCreated;
      _facade.Commands.OnMapEntityDestroyed -= HandleMapEntityDestroyed;
      _facade.Commands.OnMapEntityDisabled  -= HandleMapEntityDisabled;

      _facade.Level.OnPathfinderCacheReady -= HandleMapReplaced;
      _stampApplier.OnApplied              -= HandleStampApplied;
      _facade.Commands.OnNewTurn           -= HandleNewTurn;
    }


    /// <summary>
    /// Runs when the level's pathfinder cache is ready. A full rebuild covers the whole map, so
    /// queued tiles are discarded first rather than rebuilt again in LateTick.
    /// </summary>
    private void HandleMapReplaced() {
      if (!_facade.IsGameStarted) {
        return;
      }

      _positionsToRebuild.Clear();
      _regionManager.Rebuild(_facade.Level.GetMap().Metadata.Size);
    }


    /// <summary>
    /// Collects the distinct regions under every non-empty commander's zone, so a region shared by
    /// two commanders is refilled once. Each region is refilled immediately rather than queued.
    /// </summary>
    private void HandleNewTurn(OnNewTurnPayload newTurnPayload) {
      var regions = new HashSet<IRegion<AdventureRegionData>>();
      foreach (var commander in _facade.Commanders.All) {
        if (commander.GetIsEmpty()) {
          continue;
        }

        foreach (var zoneOffset in _commanderZoneOfControl) {
          var region = _regionManager.Data.GetRegion(commander.Position + zoneOffset);
          if (region != null) {
            regions.Add(region);
          }
        }
      }

      foreach (var region in regions) {
        _regionManager.RefillRegionWithData(region.Data, region.Tiles);
      }
    }


    private void HandleCommanderMoved(OnCommanderMovedPayload payload) {
      RefreshCommanderRegion(payload.commander);
    }


    /// <summary>
    /// The commander is removed from all regions first, so RefreshCommanderRegion finds no region
    /// through the old entry and only refills regions around the new position.
    /// </summary>
    private void HandleCommanderTeleported(TeleportCommanderCommand.Response response) {
      var commander = _facade.Commanders.Get(response.CommanderId);
      RemoveFromRegions(commander);
      RefreshCommanderRegion(commander);
    }



    /// <summary>
    /// The regions to refresh are those that already list the commander plus those under its zone
    /// at its current position. For an empty commander, each region is queued by its first tile for
    /// a full rebuild in LateTick. Otherwise its data is refilled in place now.
    /// </summary>
    private void RefreshCommanderRegion(ICommanderState commander) {
      var isEmpty = commander.GetIsEmpty();
      var regions = _regionManager.Data.All.Values.Where(x => x.Data.Commanders.ContainsKey(commander.Id)).ToHashSet();
      foreach (var zoneOffset in _commanderZoneOfControl) {
        var region = _regionManager.Data.GetRegion(commander.Position + zoneOffset);
        if (region != null) {
          regions.Add(region);
        }
      }

      foreach (var region in regions) {
        if (isEmpty) {
          _positionsToRebuild.Add(region.Tiles[0]);
        } else {
          _regionManager.RefillRegionWithData(region.Data, region.Tiles);
        }
      }
    }


    private void HandleCommanderAdded(ICommanderState newCommander) {
      RefreshCommanderRegion(newCommander);
    }


    /// <summary>
    /// Queues every blocking point of the entity's location component. An id the facade doesn't
    /// resolve, or an entity without that component, changes nothing.
    /// </summary>
    private void HandleMapEntityCreated(int mapEntityId) {
      var mapEntity = _facade.MapEntities.Get(mapEntityId);
      if (mapEntity != null && mapEntity.TryGetComponent<ILocationComponent>(out var locationComponent)) {
        _positionsToRebuild.AddRange(locationComponent.CalculatedBlockingPoints);
      }
    }


    private void HandleMapEntityDestroyed(OnMapEntityDestroyedPayload payload) {
      RemoveMapEntityFromRegions(payload.DestroyedMapEntityId);
    }


    private void HandleMapEntityDisabled(int entityId) {
      RemoveMapEntityFromRegions(entityId);
    }


    /// <summary>
    /// Uses the position stored in each region's commander entry, so the zone around where that
    /// region last recorded the commander is queued. A region with a door whose Hash equals the
    /// commander id is also queued by its first tile.
    /// </summary>
    private void HandleCommanderKilled(OnCommanderRemovedPayload payload) {
      foreach (var region in _regionManager.Data.All.Values) {
        if (region.Data.Commanders.TryGetValue(payload.CommanderId, out var commander)) {
          foreach (var zoneOffset in _commanderZoneOfControl) {
            _positionsToRebuild.Add(commander.Position + zoneOffset);
          }
        }

        if (region.Doors.Any(d => d.Hash == payload.CommanderId)) {
          _positionsToRebuild.Add(region.Tiles[0]);
        }
      }
    }


    /// <summary>
    /// An Active commander is refreshed into regions. Invisible and Escaping commanders are only
    /// removed from region data, with no rebuild. Any other state throws
    /// ArgumentOutOfRangeException.
    /// </summary>
    private void HandleCommanderInternalStateChanged(ICommanderState commander) {
      switch (commander.InternalState) {
        case Common.Gamestate.Commander.CommanderInternalState.Active: {
          RefreshCommanderRegion(commander);
          break;
        }

        case Common.Gamestate.Commander.CommanderInternalState.Invisible:
        case Common.Gamestate.Commander.CommanderInternalState.Escaping: {
          RemoveFromRegions(commander);
          break;
        }

        default:
          throw new ArgumentOutOfRangeException();
      }
    }


    private void RemoveFromRegions(ICommanderState commander) {
      foreach (var region in _regionManager.Data.All.Values) {
        if (region.Data.Commanders.ContainsKey(commander.Id)) {
          region.Data.Commanders.Remove(commander.Id);
        }
      }
    }


    /// <summary>
    /// An entry that destroys after interaction is simply removed from the region's data. Any other
    /// entity keeps its entry, and its region is queued by its first tile for a rebuild.
    /// </summary>
    private void RemoveMapEntityFromRegions(int mapEntityId) {
      foreach (var region in _regionManager.Data.All.Values) {
        if (region.Data.Entities.TryGetValue(mapEntityId, out var entity)) {
          if (entity.DestroysAfterInteraction) {
            region.Data.Entities.Remove(mapEntityId);
          } else {
            _positionsToRebuild.Add(region.Tiles[0]);
          }
        }
      }
    }


    /// <summary>
    /// Queues every tile the stamp touched, converted from int2 to Vector2Int.
    /// </summary>
    private void HandleStampApplied(int2[] points) {
      for (var i = 0; i < points.Length; i++) {
        _positionsToRebuild.Add(points[i].ToVector2Int());
      }
    }


    /// <summary>
    /// Zenject calls this each frame after the regular ticks. Tiles stay queued while the game
    /// hasn't started and are rebuilt in one batch once it has.
    /// </summary>
    public void LateTick() {
      if (!_facade.IsGameStarted) {
        return;
      }

      if (_positionsToRebuild.Count > 0) {
        _regionManager.RebuildAtPositions(_positionsToRebuild);
        _positionsToRebuild.Clear();
      }
    }
  }
}
