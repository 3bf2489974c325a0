/*
 * Builds debug text for the adventure-map region under a tile, on top of a shared base debugger.
 * The base class calls the overrides here to get regions, the map and paths. Region data comes
 * from the injected region manager, and names come from the client facade and the localization
 * handler. UpdateDebugText rebuilds the header when the region or tile changes, but rebuilds the
 * body only when the region changes, and keeps it in _bodyText between calls. A pre-delete event
 * resets CurrentRegionId to -1 so the next update rebuilds the body, and the refill button asks
 * the manager to recalculate all rooms.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Fennelia.Collections;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.Common.Map;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Zenject;

namespace SongsOfConquest.Regions.Debug
{
    public class AdventureRegionDebugger : AbstractRegionDebugger<AdventureRegionData>
    {
        [Inject] IRegionManager<AdventureRegionData> _regionManager;
        [Inject] RegionPathfinder<AdventureRegionData> _regionPathfinder;
        [Inject] ILocalizationHandler _localizationHandler;
        [Inject] IClientAdventureFacade _facade;
        [SerializeField] SongsOfConquest.Client.UI.UIButton _refillRoomsButton;

        [Inject] 
        protected override void Initialize()
        {
            _regionManager.OnRegionPreDelete += HandleRegionPredelete;
            _refillRoomsButton.OnClicked += HandleRefillRoomsClicked;
            base.Initialize();
        }

        protected override void OnDestroy()
        {
            _refillRoomsButton.OnClicked -= HandleRefillRoomsClicked;
            // _regionManager is null if injection never ran, so it is checked before
            // unsubscribing.
            if (_regionManager != null) _regionManager.OnRegionPreDelete -= HandleRegionPredelete;
        }

        void HandleRefillRoomsClicked()
        {
            _regionManager.RecalculateAllRooms();
        }

        protected override Dictionary<int, IRegion<AdventureRegionData>> GetAllRegions()
        {
            return _regionManager.Data.All;
        }

        protected override IRegion<AdventureRegionData> GetRegion(Vector2Int position)
        {
            return _regionManager.Data.GetRegion(position);
        }

        protected override IEnumerable<RegionPathNode<AdventureRegionData>> FindPath(IRegion<AdventureRegionData> from, IRegion<AdventureRegionData> to, Vector2Int targetPosition)
        {
            // Pathfinding takes a commander as context, so this uses the first current team and
            // that team's first commander; with no commander it logs an error and returns an empty
            // path.
            var team = _facade.Teams.CurrentTeams.First().Id;
            var commanders = _facade.Commanders.GetForTeam(team);

            if (commanders.Any())
            {
                return _regionPathfinder.FindPath(from, to, commanders.First(), targetPosition);
            }

            UnityEngine.Debug.LogError($"Could not find a proper path through regions - this debug tool has gone a bit out of date since we added more context when searching for paths. You might have to add or fix features depending on use case");
            return Enumerable.Empty<RegionPathNode<AdventureRegionData>>();
        }

        protected override MapFormat GetMap()
        {
            return _facade.Level.GetMap();
        }

        protected override void UpdateDebugText(IRegion<AdventureRegionData> region, Vector2Int currentTilePosition)
        {
            bool headerChanged = false;
            bool bodyChanged = false;
            
            // A new region id invalidates both header and cached body; a region that was deleted
            // left CurrentRegionId at -1, which forces this branch.
            if (CurrentRegionId != region.Id)
            {
                CurrentRegionId = region.Id;
                headerChanged = true;
                bodyChanged = true;
            }

            if (CurrentTilePosition != currentTilePosition)
            {
                CurrentTilePosition = currentTilePosition;
                headerChanged = true;
            }

            // When neither the region nor the tile changed, the text on screen is left as it is.
            if (!headerChanged)
                return;
            
            var header = new StringBuilder();
            header.AppendLine($"Region: {region.Id} ({currentTilePosition.x}, {currentTilePosition.y})");
            header.AppendLine($"Room: {region.Room.Id}. Regions In Room: {region.Room.NumberOfRegions}");
            header.AppendLine($"Tiles: {region.Tiles.Length}");
            
            // The +1 counts both ends, so Min (3,5) and Max (7,5) give Width 5 Height 1.
            var width = region.Max.x - region.Min.x + 1;
            var height = region.Max.y - region.Min.y + 1;
            
            header.AppendLine($"Width: {width} Height: {height}");
            
            if (bodyChanged)
            {
                var body = new StringBuilder();

                if (region.Doors.Count > 0)
                {
                    // A door region lists the regions it connects; any other region lists each
                    // door by what its hash identifies.
                    if(region.IsDoorRegion)
                    {
                        body.AppendLine("Door Neighbours:");
                        foreach (var neighbour in region.DoorNeighbours)
                        {
                            body.AppendLine($"\tRegion {neighbour.Id}");
                        }
                    }
                    else
                    {
                        body.AppendLine("Doors:");
                        foreach (var door in region.Doors)
                        {
                            // For Hostile doors the hash is read as a commander id; if no
                            // commander has that id, the raw hash is printed.
                            if (door.DoorType == DoorType.Hostile)
                            {
                                var commander = _facade.Commanders.Get((int)door.Hash);
                                if(commander != null)
                                    body.AppendLine($"\t{commander.Id}: {_facade.Commanders.GetName(commander.Id)}{commander.Position}");
                                else 
                                    body.AppendLine($"\t{door.Hash}");
                            }
                            
                            // Gate, Blocker and TownWallGate hashes are read as map entity ids;
                            // doors of any other type add no line.
                            if (door.DoorType == DoorType.Gate || door.DoorType == DoorType.Blocker || door.DoorType == DoorType.TownWallGate)
                            {
                                var entity = _facade.MapEntities.Get((int)door.Hash);
                                if (entity != null)
                                {
                                    var type = entity.TryGetAdventureMapEntity(out var adventureMapEntity) ? adventureMapEntity.ToString() : "unknown";
                                    body.AppendLine($"\t{entity.Id}: {type} {entity.Position}");
                                }
                                else
                                    body.AppendLine($"\t{door.Hash}");
                            }
                        }
                    }
                }

                if (region.Edges.Count > 0)
                {
                    body.AppendLine("Edges:");
                    foreach (var edge in region.Edges)
                    {
                        // The edge hash is unpacked into its start tile and length for display.
                        var extracted = RegionUtilities.ExtractEdgeData(edge.Hash);
                        body.AppendLine($"\t{edge.Hash} ({extracted.X}, {extracted.Y} Length: {extracted.Length})");
                    }
                }

                if (region.Data.Commanders.Count > 0)
                {
                    body.AppendLine("Commanders:");
                    foreach (var commander in region.Data.Commanders)
                    {
                        body.AppendLine($"\t{commander.Value.Id}: {_facade.Commanders.GetName(commander.Value.Id)}{commander.Value.Position}");
                    }
                }

                if (region.Data.Entities.Count > 0)
                {
                    body.AppendLine("Entities:");
                    foreach (var entity in region.Data.Entities)
                    {
                        body.AppendLine($"\t{entity.Value.Entity.Id}: {_localizationHandler.GetText(entity.Value.Entity.NameKey)}{entity.Value.Entity.Position}");
                    }
                }

                // Kept so that later calls which only change the tile reuse this body without
                // walking the region again.
                _bodyText = body.ToString();
            }
            
            // The freshly built header is joined with either the new body or the cached one.
            _text.Text = header + _bodyText;
        }

        void HandleRegionPredelete(OnRegionPreDeletePayload payload)
        {
            // Forgetting the id makes the next UpdateDebugText treat the tile's region as new,
            // even if a later region is given the same id.
            if (payload.RegionId == CurrentRegionId) CurrentRegionId = -1;
        }
    }
}
