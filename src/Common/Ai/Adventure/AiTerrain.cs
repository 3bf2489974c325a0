/*
 * Answers region-level map questions for the adventure AI. It maps entities, commanders and tiles
 * to regions and picks the regions worth attacking, defending, recruiting in or falling back to.
 * It also rates region paths by distance, danger, closed gates and portals. Lookups go through the
 * injected facade, region manager and decision-input caches, and region paths come from
 * NearestSafeRegionPath before being scanned for door types. FloodFillAndSelect runs a
 * breadth-first search over neighbours and portal targets for SelectNearbyRegions.
 * TryGetTransitObjects recurses through magic gates, sharing a caller-owned closedGates set so
 * that no opener is chosen twice in one chain.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fennelia.Pathfinding;
using Fennelia.UtilityAI.Blackboard;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Regions;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Ai.Adventure {
    public class AiTerrain : IAiTerrain, IKnowledgeSource {
        /// <summary>
        /// Filled in by Zenject field injection, so none of these fields is set by a constructor
        /// and all are null until the container injects the instance.
        /// </summary>
        [Inject] private ICommonAdventureFacade _adventureFacade;
        [Inject] private IRegionManager<AdventureRegionData> _regionManager;
        [Inject] private IAiDataRegistry _dataRegistry;
        [Inject] private AdventureDecisionInput _decisionInput;

        public    bool      IsEnabled { get; }
        private   IBlackboard Blackboard { get; set; }

        public void Configure(IBlackboard blackboard) {
            Blackboard = blackboard;
        }

        public IRegion<AdventureRegionData> GetRegion(IMapEntity entity) {
            return _decisionInput.MapEntityRegion.Get(entity).Region;
        }

        public IRegion<AdventureRegionData> GetRegion(IMapEntity entity, int desiredRoomId) {
            return _regionManager.GetRegion(entity, desiredRoomId);
        }

        public IRegion<AdventureRegionData> GetRegion(ICommanderState commander, int desiredRoomId = -1) {
            return _regionManager.GetRegion(commander, desiredRoomId, _adventureFacade);
        }

        /// <summary>
        /// Tries three lookups in order: the map entity on the tile, then a commander on the tile,
        /// then the raw region grid. The first non-null region wins. desiredRoomId only reaches the
        /// commander lookup, not the entity or grid lookups.
        /// </summary>
        public IRegion<AdventureRegionData> GetRegion(Vector2Int position, int desiredRoomId = -1) {
            // The first living team in CurrentTeams is the viewpoint for both tile lookups. First
            // throws if no team is alive.
            int          mainPlayerTeamId = _adventureFacade.Teams.CurrentTeams.First(x => x.IsAlive).Id;
            IMapEntity   mapEntity        = _adventureFacade.MapEntities.GetAt(mainPlayerTeamId, position);
            // Entities that fail IsValidForAdventureRegion fall through to the commander and grid
            // checks instead of returning early.
            if (mapEntity != null && mapEntity.IsValidForAdventureRegion()) {
                IRegion<AdventureRegionData> mapEntityRegion = GetRegion(mapEntity);
                if (mapEntityRegion != null) {
                    return mapEntityRegion;
                }
            }

            ICommanderState commanderState = _adventureFacade.Commanders.GetAtPoint(mainPlayerTeamId, position);
            if (commanderState != null) {
                IRegion<AdventureRegionData> commanderRegion = GetRegion(commanderState, desiredRoomId);
                if (commanderRegion != null) {
                    return commanderRegion;
                }
            }

            // Last resort: a null here is logged as an error but still returned, so callers such
            // as RestoreRegionFromPosition and GetNeighbourRegionFromPortals must handle null.
            IRegion<AdventureRegionData> region = _regionManager.Data.GetRegion(position);
            if (region == null) {
                UnityEngine.Debug.LogError($"{nameof(GetRegion)} could not find a region with position {position}");
            }

            return region;
        }

        /// <summary>
        /// Gives a rough turn count: 0 inside the same region, Int32.MaxValue when the safe region
        /// path is empty, otherwise a per-region length estimate summed along the path and divided
        /// by the commander's movement value.
        /// </summary>
        public int EstimateNumTurnsToReach(ICommanderState commander, IRegion<AdventureRegionData> destination, Vector2Int targetPosition) {
            IRegion<AdventureRegionData> commanderRegion = GetRegion(commander);
            if (commanderRegion.Id == destination.Id) {
                return 0;
            }

            NearestSafeRegionPathDecisionInput.Data decisionData = _decisionInput.NearestSafeRegionPath.Get(
                commander, commanderRegion, destination, targetPosition);
            if (!decisionData.Path.Any()) {
                return Int32.MaxValue;
            }

            int approxDistance = 0;
            foreach (RegionPathNode<AdventureRegionData> node in decisionData.Path) {
                // Each region counts as about sqrt(1.5 × tile count) tiles to cross. For example,
                // regions of 24 and 6 tiles give sqrt(36)=6 plus sqrt(9)=3, for an approxDistance
                // of 9.
                approxDistance += Mathf.RoundToInt(Mathf.Sqrt(node.Region.Tiles.Length * 1.5f));
            }

            return Mathf.RoundToInt(approxDistance / commander.Stats.Movement.GetValue());
        }

        /// <summary>
        /// Region lookup by tile, used when a stored region reference has to be re-resolved. The
        /// region argument is only read for the error text. A failed lookup logs twice, once inside
        /// GetRegion(position) and once here, and then returns null.
        /// </summary>
        public IRegion<AdventureRegionData> RestoreRegionFromPosition(IRegion<AdventureRegionData> region, Vector2Int position, int desiredRoomId = -1) {
            IRegion<AdventureRegionData> resultRegion = GetRegion(position, desiredRoomId);
            if (resultRegion != null) {
                return resultRegion;
            }

            UnityEngine.Debug.LogError(region == null
                ? $"{nameof(RestoreRegionFromPosition)} could not restore unknown region from position {position}"
                : $"{nameof(RestoreRegionFromPosition)} could not restore region (ID: {region.Id}) from position {position}");
            return null;
        }

        /// <summary>
        /// Collects target regions from three sources, in order: attackable towns, attackable
        /// settlements and visible enemy commanders. The HashSet merges duplicates when several
        /// targets share one region.
        /// </summary>
        public IEnumerable<IRegion<AdventureRegionData>> GetAttackableRegions(ICommanderState commander) {
            // These Where filters are deferred, so IsAttackable runs while the foreach loops below
            // enumerate them, not at this line.
            IEnumerable<IMapEntity>  towns       = _adventureFacade.MapEntities.GetAllWithinCategory(MapEntityCategory.Town).Where(e => _decisionInput.IsAttackable(commander, e));
            IEnumerable<IMapEntity>  settlements = _adventureFacade.MapEntities.GetAllWithinCategory(MapEntityCategory.Settlement).Where(e => _decisionInput.IsAttackable(commander, e));
            HashSet<IRegion<AdventureRegionData>> attackableRegions   = new();

            foreach (IMapEntity town in towns) {
                // An entity with no claimable component is never skipped here. Only entities whose
                // original owner team reports neutral are dropped.
                if (town.TryGetComponent(out IClaimableComponent claimableComponent) &&
                    _adventureFacade.Teams.Get(claimableComponent.OriginalOwnerTeamId).GetIsNeutral()) {
                    // NOTE: towns can start out as unclaimed, if so they should not be priorities as targets
                    continue;
                }

                // Targets on tiles the commander's team has not explored are left out, so the AI
                // only targets what that team has seen.
                if (!_adventureFacade.Level.GetIsPointExplored(commander.TeamId, town.Position)) {
                    continue;
                }

                attackableRegions.Add(GetRegion(town));
            }

            foreach (IMapEntity settlement in settlements) {
                if (settlement.TryGetComponent(out IClaimableComponent claimableComponent) && _adventureFacade.Teams.Get(claimableComponent.OriginalOwnerTeamId).GetIsNeutral()) {
                    // NOTE: settlements can start out as unclaimed, if so they should not be priorities as targets
                    continue;
                }

                if (!_adventureFacade.Level.GetIsPointExplored(commander.TeamId, settlement.Position)) {
                    continue;
                }

                attackableRegions.Add(GetRegion(settlement));
            }

            // also, commanders can move around and block other commanders, this should also be taken into account
            foreach (ICommanderState enemyCommander in _adventureFacade.Commanders.All) {
                // Skips dead or empty commanders, partners of the commander's team, and commanders
                // on unexplored tiles.
                if (!enemyCommander.IsAlive
                    || enemyCommander.GetIsEmpty()
                    || _adventureFacade.Teams.IsInPartnership(commander.TeamId, enemyCommander.TeamId)
                    || !_adventureFacade.Level.GetIsPointExplored(commander.TeamId, enemyCommander.Position)) {
                    continue;
                }

                IRegion<AdventureRegionData> enemyCommanderRegion = GetRegion(enemyCommander);
                // A commander whose region cannot be resolved is ignored instead of adding null.
                if (enemyCommanderRegion == null) { continue; }
                bool        includeRegion = true;
                // Scans every entity registered in the enemy's region for a town whose walls level
                // is above 1. An enemy standing on one of that town's walled points makes the
                // whole region unattackable.
                foreach (KeyValuePair<int, MapEntityRegionData> mapEntityPerRegion in enemyCommanderRegion.Data.Entities) {
                    IMapEntity mapEntity = mapEntityPerRegion.Value.Entity;

                    if (mapEntity.Category != MapEntityCategory.Town
                        || !mapEntity.TryGetComponent(out IWallsComponent wallsComponent)
                        || wallsComponent.Level <= 1) { continue; }

                    // Copies the walled points into a HashSet so that the membership test on the
                    // next line is a hash lookup.
                    HashSet<Vector2Int> positionsWithinWalls = new HashSet<Vector2Int>(LevelUpMapEntityWallsCommand.AllPointsWithinTownWithWalls(mapEntity));
                    if (!positionsWithinWalls.Contains(enemyCommander.Position)) { continue; }

                    includeRegion = false;
                    break;
                }

                if (includeRegion) {
                    attackableRegions.Add(enemyCommanderRegion);
                }
            }

            // GetRegion(entity) for towns and settlements may return null. Removing it here means
            // no result contains null.
            attackableRegions.Remove(null);
            return attackableRegions;
        }

        /// <summary>
        /// Runs lazily as an iterator, so ShouldDefend and the region lookups happen again on every
        /// enumeration. It uses no set, so two defended entities in one region yield that region
        /// twice.
        /// </summary>
        public IEnumerable<IRegion<AdventureRegionData>> GetDefendableRegions(ICommanderState commander) {
            foreach (IMapEntity town in _adventureFacade.MapEntities.GetAllWithinCategory(MapEntityCategory.Town)) {
                if (_decisionInput.ShouldDefend(commander, town)) {
                    yield return GetRegion(town);
                }
            }

            foreach (IMapEntity settlement in _adventureFacade.MapEntities.GetAllWithinCategory(MapEntityCategory.Settlement)) {
                if (_decisionInput.ShouldDefend(commander, settlement)) {
                    yield return GetRegion(settlement);
                }
            }
        }

        /// <summary>
        /// Gives the regions of the entities GetOwnedRecruitmentEntities returns for this
        /// commander, with duplicates merged by the HashSet.
        /// </summary>
        public IEnumerable<IRegion<AdventureRegionData>> GetRecruitmentRegions(ICommanderState commander) {
            IEnumerable<IMapEntity> recruitmentLocations = _decisionInput.GetOwnedRecruitmentEntities(commander);
            HashSet<IRegion<AdventureRegionData>> recruitmentRegions = new();
            recruitmentLocations.ForEach(location => recruitmentRegions.Add(GetRegion(location)));
            return recruitmentRegions;
        }

        /// <summary>
        /// Gives fallback regions: those of the towns and settlements the facade reports as
        /// originally owned by the commander's team, merged by the HashSet.
        /// </summary>
        public IEnumerable<IRegion<AdventureRegionData>> GetHunkerDownRegions(ICommanderState commander) {
            HashSet<IRegion<AdventureRegionData>> hunkerDownRegions = new();

            foreach (IMapEntity town in _adventureFacade.MapEntities.GetAllOriginallyOwnedEntitiesWithinCategory(commander.TeamId, MapEntityCategory.Town)) {
                hunkerDownRegions.Add(GetRegion(town));
            }

            foreach (IMapEntity settlement in _adventureFacade.MapEntities.GetAllOriginallyOwnedEntitiesWithinCategory(commander.TeamId, MapEntityCategory.Settlement)) {
                hunkerDownRegions.Add(GetRegion(settlement));
            }

            return hunkerDownRegions;
        }

        /// <summary>
        /// Breadth-first picks up to maxNumRegions regions from startingRegion. With the default
        /// selector and maxNumRegions of 1, a selectable start region is the only result.
        /// </summary>
        public IEnumerable<IRegion<AdventureRegionData>> SelectNearbyRegions(
                IRegion<AdventureRegionData>                                                startingRegion,
                int                                                                         lookingTeamId,
                Func<IRegion<AdventureRegionData>, AdventureDecisionInput, SelectRegionResult> selector = null,
                int                                                                         maxNumRegions  = 1) {
            // Default selector: an ordinary region is selected and expanded. A door region is
            // neither selected nor expanded unless its door is the region's main door and
            // IsPassable for lookingTeamId.
            Func<IRegion<AdventureRegionData>, AdventureDecisionInput, SelectRegionResult> selectedDelegate = selector ?? ((region, input) => {
                if (region.IsDoorRegion) {
                    Door door = region.Door;
                    if (!_adventureFacade.IsMainRegionDoor(door, region)) {
                        // A door region whose door is not its main door is treated as impassable,
                        // so the search stops at it.
                        UnityEngine.Debug.LogError("Could not determine what door makes the region a region door. Assuming it will not be able to pass through");
                        return SelectRegionResult.StopExpand;
                    }

                    if (!_adventureFacade.IsPassable(door, lookingTeamId)) {
                        return SelectRegionResult.StopExpand;
                    }
                }

                return SelectRegionResult.SelectAndExpand;
            });

            List<IRegion<AdventureRegionData>> nearbyExplorable = new();
            FloodFillAndSelect(startingRegion, maxNumRegions, nearbyExplorable, lookingTeamId, selectedDelegate);
            return nearbyExplorable;
        }

        /// <summary>
        /// Gets the regions that represents the inside of a town. You need this because towns are big, and commanders might
        /// be inside it. This method will get any explorable zones accounting for that.
        /// </summary>
        public List<IRegion<AdventureRegionData>> GetNearbyRegions(IMapEntity townOrSettlement) {
            // The doc comment above says what this is for. With walls above level 1, the result is
            // every region reached through the town's wall gates. Without such walls, it is just
            // the entity's own region.
            List<IRegion<AdventureRegionData>> nearbyRegions = new();
            IRegion<AdventureRegionData>       mapEntityRegion = GetRegion(townOrSettlement);

            if (townOrSettlement.TryGetComponent(out IWallsComponent wallsComponent) && wallsComponent.Level > 1) {
                foreach (IRegion<AdventureRegionData> doorNeighbour in mapEntityRegion.DoorNeighbours) {
                    // Only gates of type TownWallGate lead into the walled interior. Other door
                    // neighbours of the town region are ignored.
                    if (doorNeighbour.Door.DoorType != DoorType.TownWallGate) { continue; }

                    foreach (IRegion<AdventureRegionData> nearbyNeighbour in doorNeighbour.DoorNeighbours) {
                        // Leaves out the gate region itself and regions already added, so each
                        // region appears once even when two gates share it. Contains on a List
                        // makes this a linear check.
                        if (nearbyNeighbour.Id == doorNeighbour.Id || nearbyRegions.Contains(nearbyNeighbour)) { continue; }

                        nearbyRegions.Add(nearbyNeighbour);
                    }
                }
            } else {
                nearbyRegions.Add(mapEntityRegion);
            }

            return nearbyRegions;
        }

        /// <summary>
        /// Breadth-first flood fill that appends to nearbyExplorable until it holds maxNumRegions
        /// or the queue runs dry. If the list already holds that many on entry, nothing is added.
        /// </summary>
        private void FloodFillAndSelect(
                IRegion<AdventureRegionData>                                                  startRegion,
                int                                                                           maxNumRegions,
                List<IRegion<AdventureRegionData>>                                       nearbyExplorable,
                int                                                                           lookingTeamId,
                Func<IRegion<AdventureRegionData>, AdventureDecisionInput, SelectRegionResult> select
        ) {
            HashSet<int>                     visited = new();
            Queue<IRegion<AdventureRegionData>> queue   = new();

            queue.Enqueue(startRegion);
            // Counts are checked before each dequeue, so maxNumRegions of 0 or less adds nothing.
            while (nearbyExplorable.Count < maxNumRegions && queue.TryDequeue(out IRegion<AdventureRegionData> current)) {
                // Regions are marked visited when dequeued, not when queued. A region can sit in
                // the queue more than once, but the selector runs on it only once.
                if (!visited.Add(current.Id)) { continue; }

                SelectRegionResult selectResult = select(current, _decisionInput);
                // StopExpand drops the region completely: it is not added and its neighbours are
                // not queued, which is how impassable doors block the search.
                if (selectResult == SelectRegionResult.StopExpand) { continue; }

                // Results other than the three handled here fall through to expansion without
                // selection.
                if (selectResult == SelectRegionResult.SelectAndExpand || selectResult == SelectRegionResult.SelectAndStopExpand) {
                    nearbyExplorable.Add(current);
                    if (nearbyExplorable.Count >= maxNumRegions) { return; }
                    // SelectAndStopExpand keeps the region but does not search past it.
                    if (selectResult == SelectRegionResult.SelectAndStopExpand) { continue; }
                }

                foreach (IRegion<AdventureRegionData> neighbour in current.Neighbours) {
                    if (visited.Contains(neighbour.Id)) { continue; }
                    queue.Enqueue(neighbour);
                }

                // Portals count as neighbours, so the fill can jump to teleport destinations that
                // lookingTeamId can use.
                foreach (IRegion<AdventureRegionData> neighbour in GetNeighbourRegionFromPortals(current, lookingTeamId)) {
                    // Portal targets come from GetRegion(position), which can return null, so null
                    // is filtered here.
                    if (neighbour == null || visited.Contains(neighbour.Id)) { continue; }
                    queue.Enqueue(neighbour);
                }
            }

            queue.Clear();
        }

        /// <summary>
        /// Gives the regions at every teleport target of the portal doors on this region, for
        /// lookingTeamId. It returns an empty sequence when the region has no portal doors.
        /// </summary>
        public IEnumerable<IRegion<AdventureRegionData>> GetNeighbourRegionFromPortals(IRegion<AdventureRegionData> region, int lookingTeamId) {
            List<Door> portalDoors = new List<Door>();
            foreach (Door door in region.Doors) {
                if (door.DoorType == DoorType.Portal) {
                    portalDoors.Add(door);
                }
            }

            if (!portalDoors.Any()) {
                return Enumerable.Empty<IRegion<AdventureRegionData>>();
            }
            
            List<IRegion<AdventureRegionData>> result = new();
            foreach (Door portalDoor in portalDoors) {
                // The portal door's hash, cast to int, is the key of its entity in the region's
                // entity table. A portal door missing from that table is skipped without a log.
                if (region.Data.Entities.TryGetValue((int)portalDoor.Hash, out MapEntityRegionData regionData)) {
                    if (regionData.Entity.TryGetComponent(out ITeleportComponent teleportComponent)) {
                        TeleportInteractionResult[] teleportCheckResult;
                        if (teleportComponent.TryGetTargets(out teleportCheckResult, lookingTeamId)) {
                            foreach (TeleportInteractionResult teleportInteractionResult in teleportCheckResult) {
                                // Each target location is turned into a region by tile, so the
                                // result can contain null or repeat a region.
                                result.Add(GetRegion(teleportInteractionResult.location));
                            }
                        }
                    } else {
                        UnityEngine.Debug.LogError($"Found a door/entity (Id:{portalDoor.Hash}) registered as a portal but it had no teleport component");
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Gives a region-to-region cost: the number of nodes in the safe path to the first tile of
        /// to, at least 1. A region to itself costs 0.5, below any cross-region cost. An empty path
        /// to another region also costs 1.
        /// </summary>
        public float CalculatePathCost(ICommanderState commander, IRegion<AdventureRegionData> from, IRegion<AdventureRegionData> to) {
            if (!from.Equals(to)) {
                return Mathf.Max(_decisionInput.NearestSafeRegionPath.Get(commander, from, to, to.Tiles.First()).Path.Count(), 1);
            }

            return .5f;
        }

        public bool IsPathDangerous(ICommanderState commander, IEnumerable<RegionPathNode<AdventureRegionData>> path) {
            foreach (RegionPathNode<AdventureRegionData> node in path) {
                // A node counts only when it is entered through a hostile door and IsDoorDangerous
                // judges that door unsafe for this commander. The first such node makes the whole
                // path dangerous.
                if (node.Connection.EntranceType != EntranceType.FromDoor || node.Connection.Door.DoorType != DoorType.Hostile || !IsDoorDangerous(commander, node.Connection.Door)) { continue; }
                return true;
            }

            return false;
        }

        /// <summary>
        /// Non-hostile doors are never dangerous. For a hostile door, the guarding commander's
        /// threat against this commander is tested with IsSafeHostileThreat for the commander's
        /// team.
        /// </summary>
        public bool IsDoorDangerous(ICommanderState commander, Door door) {
            if (door.DoorType != DoorType.Hostile) { return false; }
            ThreatLevelPayload payload        = GetDoorThreatlevel(commander, door);
            ITeamState         commanderTeam = _adventureFacade.Teams.Get(commander.TeamId);
            return !payload.IsSafeHostileThreat(commanderTeam);
        }

        /// <summary>
        /// A hostile door's hash is the id of the guarding commander. If no commander has that id,
        /// GetDoorHostile logs an error, this method adds a warning, and ThreatLevelPayload.none is
        /// returned.
        /// </summary>
        public ThreatLevelPayload GetDoorThreatlevel(ICommanderState commander, Door door) {
            ICommanderState doorHostile = GetDoorHostile(door.Hash);
            if (doorHostile != null) {
                return _decisionInput.CommanderThreatLevel.Get(commander, doorHostile).Threat;
            }

            UnityEngine.Debug.LogWarning("Found door that's not a hostile/commander, which is assumed by AI");
            return ThreatLevelPayload.none;
        }

        public ICommanderState GetDoorHostile(uint doorHash) {
            // Casts the door hash to an int and uses it as a commander id.
            ICommanderState hostile = _adventureFacade.Commanders.Get((int)doorHash);
            if (hostile == null) {
                UnityEngine.Debug.LogError("Found hostile door that's not a hostile.");
            }

            return hostile;
        }

        public IMapEntity GetDoorEntity(uint doorHash) {
            // Entity-based doors use their hash, cast to an int, as the map entity id.
            IMapEntity door = _adventureFacade.MapEntities.Get((int)doorHash);
            if (door == null) {
                UnityEngine.Debug.LogError("Found entity-based door that's not an entity.");
            }

            return door;
        }

        /// <summary>
        /// Gives a door's position: a hostile door yields its commander's position, and any other
        /// non-default door type yields its entity's position. The default door type leaves the
        /// zero vector.
        /// </summary>
        public Vector2Int GetDoorCenterPosition(Door door) {
            Vector2Int position = new();
            if (door.DoorType == DoorType.Hostile) {
                position = GetDoorHostile(door.Hash).Position;
            } else if (door.DoorType != default(DoorType)) {
                position = GetDoorEntity(door.Hash).Position;
            }

            return position;
        }

        /// <summary>
        /// True when checkIfIsChoke has a neighbour n, other than relativeToThis, that has some
        /// neighbour nn other than relativeToThis and n itself, and also some neighbour nnn
        /// differing from relativeToThis, n and nn. So n must have at least two neighbours besides
        /// relativeToThis. For example, if n's neighbours are {relativeToThis, A}, n fails, but {A,
        /// B} passes.
        /// </summary>
        public bool IsChoke(IRegion<AdventureRegionData> relativeToThis, IRegion<AdventureRegionData> checkIfIsChoke) {
            return checkIfIsChoke.Neighbours.Any(n => {
                return n.Id != relativeToThis.Id
                       && n.Neighbours.Any(nn => {
                           return nn.Id != relativeToThis.Id
                                  && nn.Id            != n.Id
                                  && n.Neighbours.Any(nnn => {
                                      return relativeToThis.Id != nnn.Id
                                             && nnn.Id         != n.Id
                                             && nnn.Id         != nn.Id;
                                  });
                       });
            });
        }

        /// <summary>
        /// Decides whether a region is a small dead end holding entities. Door regions, empty
        /// regions and regions over 64 tiles are never pockets.
        /// </summary>
        public bool IsPocket(IRegion<AdventureRegionData> region) {
            if (region.IsDoorRegion) { return false; }
            if (region.Data.Entities.Count == 0) { return false; }

            int numTiles = region.Tiles.Length;
            if (numTiles > 64) { return false; }

            int numEdgeNeighbours = region.EdgeNeighbours.Count();
            // A region with edge neighbours is a pocket only with exactly one. It then returns
            // without its doors being checked.
            if (numEdgeNeighbours > 0) {
                if (numEdgeNeighbours == 1) { return true; }
                return false;
            }

            int numDoorNeighbours = region.DoorNeighbours.Count();
            // With no edge neighbours, more than one door neighbour combined with more than 32
            // tiles rules a pocket out. For example, 40 tiles and 2 doors return false, while 30
            // tiles and 2 hostile doors return true.
            if (numDoorNeighbours > 1 && numTiles > 32) { return false; }

            // Every door neighbour must be a hostile door region, so a pocket is reachable only
            // past hostile commanders. A region with no neighbours at all passes this loop and
            // counts as a pocket.
            foreach (IRegion<AdventureRegionData> neighbour in region.DoorNeighbours) {
                if (neighbour.Door.DoorType != DoorType.Hostile) { return false; }
            }

            return true;
        }

        /// <summary>
        /// True for a hostile door region that has at least one pocket among its door neighbours.
        /// </summary>
        public bool IsGuardingPocket(IRegion<AdventureRegionData> region) {
            if (!region.IsDoorRegion || region.Door.DoorType != DoorType.Hostile) { return false; }
            foreach (IRegion<AdventureRegionData> doorNeighbour in region.DoorNeighbours) {
                if (IsPocket(doorNeighbour)) {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// True for a hostile door region with at most one door neighbour, so a region with no door
        /// neighbours also counts.
        /// </summary>
        public bool IsGuardingOnlyValue(IRegion<AdventureRegionData> region) {
            if (!region.IsDoorRegion || region.Door.DoorType != DoorType.Hostile) { return false; }
            if (region.DoorNeighbours.Count() > 1) { return false; }
            return true;
        }

        /// <summary>
        /// Gathers a cluster around a non-door region: each nearby hostile guard the commander can
        /// pass safely, plus the pockets behind the guards that watch pockets. Door regions return
        /// an empty list.
        /// </summary>
        public List<IRegion<AdventureRegionData>> GetClusterRegions(ICommanderState commander, IRegion<AdventureRegionData> region) {
            List<IRegion<AdventureRegionData>> clusterRegions = new();

            if (region.IsDoorRegion) { return clusterRegions; }
            foreach (IRegion<AdventureRegionData> doorNeighbour in region.DoorNeighbours) {
                Door door = doorNeighbour.Door;
                if (!_adventureFacade.IsMainRegionDoor(door, doorNeighbour)) { continue; }
                if (!_adventureFacade.IsPassable(door, commander.TeamId)) { continue; }
                // A door region is considered only if it is the main region for its door, passable
                // for the commander's team and not dangerous to this commander.
                if (IsDoorDangerous(commander, door)) { continue; }

                // The list is not deduplicated, so a guard that passes both tests, or a pocket
                // behind two guards, appears more than once.
                if (IsGuardingOnlyValue(doorNeighbour)) {
                    clusterRegions.Add(doorNeighbour);
                }

                if (IsGuardingPocket(doorNeighbour)) {
                    clusterRegions.Add(doorNeighbour);

                    // The pocket neighbours of a guard may include region itself, if it counts as
                    // a pocket.
                    foreach (IRegion<AdventureRegionData> doorNeighbourNeighbour in doorNeighbour.DoorNeighbours) {
                        if (!IsPocket(doorNeighbourNeighbour)) { continue; }
                        clusterRegions.Add(doorNeighbourNeighbour);
                    }
                }
            }

            return clusterRegions;
        }

        /// <summary>
        /// True as soon as any tile within the commander's remaining moves is shown free of danger
        /// by the threat map, and false when no tile is reachable.
        /// </summary>
        public bool CanReachAnySafePosition(ICommanderState commander) {
            foreach (PathNode connectedPoint in _adventureFacade.Level.PointsWithinReach(commander.TeamId, commander.Position, commander.MovesLeft)) {
                // The threat value depends only on the commander and its troops, so it is the same
                // for every point of the loop.
                float threat = _decisionInput.ThreatLevelUtility.GetThreatValue(commander, _adventureFacade.Troops.GetForCommander(commander.Id));

                if (!_decisionInput.ThreatMapShowsDanger(commander, threat, connectedPoint.point.ToVector2Int())) {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// True when the safe region path to targetPosition enters a node through a gate door whose
        /// entity is a closed gate. Paths within one region never count.
        /// </summary>
        public bool HasClosedGatesInPath(ICommanderState commander, IRegion<AdventureRegionData> from, IRegion<AdventureRegionData> to, Vector2Int targetPosition) {
            if (from.Id == to.Id) { return false; }
            NearestSafeRegionPathDecisionInput.Data pathDecision = _decisionInput.NearestSafeRegionPath.Get(commander, from, to, targetPosition);
            foreach (RegionPathNode<AdventureRegionData> node in pathDecision.Path) {
                RegionConnectionReference connection = node.Connection;
                if (connection.EntranceType != EntranceType.FromDoor || connection.Door.DoorType != DoorType.Gate || !GetDoorEntity(connection.Door.Hash).IsClosedGate()) { continue; }
                return true;
            }

            return false;
        }

        /// <summary>
        /// Works out what the commander must pass through before following path. If the first
        /// closed gate on the path has openers, it finds a magic gate that opens it and returns
        /// true. It sets foundSafeRoute to false when no opener can be reached safely. With no
        /// closed gate, it returns the first portal on the path, and it returns false when there is
        /// neither.
        /// </summary>
        public bool TryGetTransitObjects(
            ICommanderState                                       commander,
            IEnumerable<RegionPathNode<AdventureRegionData>> path,
            HashSet<int>                                          closedGates,
            out Vector2Int                                        transitPosition,
            out IMapEntity                                        transitEntity,
            out int                                               transitRegionDestinationId,
            out bool                                              foundSafeRoute,
            out Door                                              stoppedAtDoor) {
            // Defaults: no position or entity, destination id -1, safe route and an invalid door.
            // transitRegionDestinationId stays -1 on gate results unless a nested call sets it.
            transitPosition            = new Vector2Int();
            transitEntity              = null;
            transitRegionDestinationId = -1;
            foundSafeRoute             = true;
            stoppedAtDoor              = Door.Invalid;
            IRegion<AdventureRegionData> sourceRegion = GetRegion(commander);
            // Only the first node entered through a closed gate is handled. Later gates on the
            // path are left to later calls.
            RegionPathNode<AdventureRegionData> closedGate = path.FirstOrDefault(p =>
                p.Connection.EntranceType == EntranceType.FromDoor
                && p.Connection.Door.DoorType == DoorType.Gate
                && GetDoorEntity(p.Connection.Door.Hash).IsClosedGate());

            if (closedGate != null) {
                IMapEntity closedGateEntity = GetDoorEntity(closedGate.Connection.Door.Hash);
                // A closed gate without a magic-gate component has no opener to search for and
                // goes straight to the unsafe result.
                if (closedGateEntity.TryGetComponent(out IMagicGateCommonComponent closedGateComponent)) {
                    IEnumerable<IMapEntity> mapEntities = _adventureFacade.MapEntities.GetAllEntitiesWithComponent<IMagicGateCommonComponent>();
                    foreach (IMapEntity gateEntity in mapEntities) {
                        // closedGates holds openers already being routed to further up the
                        // recursion, which stops two gates that need each other from looping
                        // forever.
                        if (_decisionInput.OpensGate(closedGateEntity, gateEntity) && !closedGates.Contains(gateEntity.Id)) {
                            transitEntity   = gateEntity;
                            // The transit entity and position are set before this opener is
                            // confirmed usable. If every opener is later rejected, they still hold
                            // the last one tried when foundSafeRoute turns false.
                            transitPosition = transitEntity?.Position ?? new Vector2Int();
                            IRegion<AdventureRegionData> gateRegion = GetRegion(gateEntity);

                            // An opener in the commander's own region needs no path and is
                            // accepted at once.
                            if (sourceRegion.Id == gateRegion.Id) {
                                foundSafeRoute = true;
                            } else {
                                NearestSafeRegionPathDecisionInput.Data pathDecision = _decisionInput.NearestSafeRegionPath.Get(commander, sourceRegion, gateRegion, gateRegion.Tiles.First());
                                IEnumerable<RegionPathNode<AdventureRegionData>> gatePath = pathDecision.Path;
                                if (!gatePath.Any()) {
                                    // Remembers the closed gate as the point where progress
                                    // stopped and moves on to the next opener.
                                    stoppedAtDoor = closedGate.Connection.Door;
                                    continue;
                                }

                                if (IsPathDangerous(commander, gatePath)) { continue; }

                                foundSafeRoute = true;
                                // Adds the opener before recursing so the nested search cannot
                                // choose it again. It is removed only when the nested call returns
                                // true; otherwise it stays in the caller's set.
                                closedGates.Add(gateEntity.Id);
                                // The recursion checks whether reaching this opener needs its own
                                // gate or portal. If the nested result is unsafe, this opener is
                                // dropped. If it is safe, its transit data replaces this opener's,
                                // so the first step to take wins.
                                if (TryGetTransitObjects(commander, gatePath, closedGates, out Vector2Int closedGatePosition, out IMapEntity closedGateTransitEntity, out int closedGateRegionDestinationId, out bool closedGateFoundSafeRoute, out Door stoppedAtDoor2)) {
                                    closedGates.Remove(gateEntity.Id);
                                    if (!closedGateFoundSafeRoute) {
                                        stoppedAtDoor = stoppedAtDoor2;
                                        continue;
                                    }

                                    transitPosition            = closedGatePosition;
                                    transitEntity              = closedGateTransitEntity;
                                    transitRegionDestinationId = closedGateRegionDestinationId;
                                    foundSafeRoute             = closedGateFoundSafeRoute;
                                    stoppedAtDoor              = stoppedAtDoor2;
                                }
                            }

                            return true;
                        }
                    }
                }

                // A closed gate with no usable opener still returns true, and foundSafeRoute set
                // to false tells the caller the route is blocked.
                foundSafeRoute = false;
                return true;
            }

            foreach (RegionPathNode<AdventureRegionData> node in path) {
                // With no closed gate, the first portal on the path is the transit object, and its
                // destination id is the region of the node entered through it.
                if (node.Connection.EntranceType == EntranceType.FromDoor && node.Connection.Door.DoorType == DoorType.Portal) {
                    transitEntity              = GetDoorEntity(node.Connection.Door.Hash);
                    transitPosition            = transitEntity?.Position ?? new Vector2Int();
                    transitRegionDestinationId = node.Region.Id;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Picks a tile to head for along path. The first usable door (hostile commander, gate,
        /// portal, blocker or town wall gate) ends the search at its position. Edge connections
        /// give the nearest edge tile, but a second valid edge also ends the search, so with two
        /// edges before any door the second edge's tile wins. Returns false when nothing usable is
        /// found.
        /// </summary>
        public bool TryGetNearestConnectionPosition(IEnumerable<RegionPathNode<AdventureRegionData>> path, ICommanderState commander, out Vector2Int nearest) {
            // With no valid connection, it falls back to the first tile of the last region and
            // returns false. Last throws if path is empty.
            if (!path.Any(n => n.Connection.IsValid())) {
                UnityEngine.Debug.LogWarning("Could not find any connections from region pathfinder result, will use workaround");
                nearest = path.Last().Region.Tiles[0];
                return false;
            }

            nearest = new Vector2Int();
            bool foundConnectionPosition = false;
            bool shouldStopLoop = false;
            bool foundConnectionMultipleTimes = false;
            foreach (RegionPathNode<AdventureRegionData> node in path) {
                if (!node.Connection.IsValid()) { continue; }

                switch (node.Connection.EntranceType) {
                    case EntranceType.FromEdge: {
                        if (!IsValidNearestConnectionEdge(commander, node.Connection.Edge)) { break; }
                        IEnumerable<Vector2Int> points = RegionUtilities.ExtractEdgeData(node.Connection.Edge.Hash).Positions;
                        // Picks the edge tile with the smallest Euclidean distance to the
                        // commander. OrderBy is stable, so ties keep the edge's own order.
                        nearest = points.OrderBy(p => { return Vector2Int.Distance(commander.Position, p); }).First();
                        foundConnectionPosition = true;
                        if (foundConnectionMultipleTimes) {
                            shouldStopLoop = true;
                        } else {
                            foundConnectionMultipleTimes = true;
                        }
                        break;
                    }
                    case EntranceType.FromDoor: {
                        switch (node.Connection.Door.DoorType) {
                            case DoorType.Hostile: {
                                ICommanderState hostile = GetDoorHostile(node.Connection.Door.Hash);
                                // A connection point on the commander's own tile is skipped, so
                                // the loop moves on to the next node.
                                if (hostile == null || !IsValidNearestConnectionPosition(commander, hostile.Position)) { break; }
                                nearest = hostile.Position;
                                foundConnectionPosition = true;
                                shouldStopLoop = true;
                                break;
                            }
                            
                            case DoorType.Gate:
                            case DoorType.Portal:
                            case DoorType.Blocker:
                            case DoorType.TownWallGate: {
                                IMapEntity mapEntity = GetDoorEntity(node.Connection.Door.Hash);
                                if (mapEntity == null || !IsValidNearestConnectionPosition(commander, mapEntity.Position)) { break; }
                                nearest = mapEntity.Position;
                                foundConnectionPosition = true;
                                shouldStopLoop = true;
                                break;
                            }

                            default:
                                UnityEngine.Debug.LogError($"Commander (Id: {commander.Id}) tried to create check nearest position of {nameof(RegionConnectionReference)} {node.Connection.EntranceType} which has no implementation");
                                // Unknown door types end the search. A position found earlier from
                                // an edge is still returned as true.
                                shouldStopLoop = true;
                                break;
                        }

                        break;
                    }
                        
                    default:
                        UnityEngine.Debug.LogError($"Commander (Id: {commander.Id}) tried to create check nearest position of {nameof(RegionConnectionReference)} {node.Connection.EntranceType} which has no implementation");
                        shouldStopLoop = true;
                        break;
                }

                if (shouldStopLoop) {
                    break;
                }
            }

            return foundConnectionPosition;
        }

        /// <summary>
        /// True only when the edge has at least one tile and none of its tiles is the commander's
        /// tile. An empty edge is never valid.
        /// </summary>
        private bool IsValidNearestConnectionEdge(ICommanderState commander, Edge edge) {
            IEnumerable<Vector2Int> points = RegionUtilities.ExtractEdgeData(edge.Hash).Positions;
            bool invalidEdge = points.Any();
            foreach (Vector2Int point in points) {
                if (!IsValidNearestConnectionPosition(commander, point)) {
                    invalidEdge = false;
                    break;
                }
            }

            return invalidEdge;
        }

        /// <summary>
        /// A connection point is usable only when the commander is not already standing on it.
        /// </summary>
        private bool IsValidNearestConnectionPosition(ICommanderState commander, Vector2Int position) {
            return commander.Position != position;
        }
    }
}
