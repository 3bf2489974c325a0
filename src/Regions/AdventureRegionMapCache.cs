/*
 * Classifies adventure-map tiles for building regions. It decides which tiles are valid, which
 * moves between tiles count as connected, and which tiles act as doors that separate regions. The
 * door kinds are commanders whose GetIsEmpty is true, barrier magic gates, teleports, stop signs
 * and town wall gates. All queries use one team's view, LookingTeamId, which is read lazily from
 * the facade and replaced on each new turn through the OnNewTurn handler that Init adds and
 * Dispose removes. GetDoors runs a breadth-first search over a tile set, stepping outward with
 * IsValidDoorConnection and collecting each door once through the door helpers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Common.Map;
using UnityEngine;
using IStopSignComponent = SongsOfConquest.Common.Entities.Adventure.IStopSignComponent;
using ITeleportComponent = SongsOfConquest.Common.Entities.Adventure.ITeleportComponent;
using ITownWallGateComponent = SongsOfConquest.Common.Entities.Adventure.ITownWallGateComponent;
using IMagicGateCommonComponent = SongsOfConquest.Common.Entities.Adventure.IMagicGateCommonComponent;
using Zenject;

namespace SongsOfConquest.Regions
{
    public class AdventureRegionMapCache : IRegionMapCache, IDisposable
    {
        /// <summary>
        /// Source of teams, level data, commanders and map entities; every query below goes through
        /// it.
        /// </summary>
        private ICommonAdventureFacade _facade;
        /// <summary>
        /// Supplies the orthogonal neighbours that GetDoors expands to.
        /// </summary>
        private readonly IRegionNeighborLookup _neighborLookup;
        /// <summary>
        /// Null until the first gate query, then maps each barrier magic gate's Position to its
        /// entity. Nothing in this class clears it, so later changes to obstacles are not
        /// reflected.
        /// </summary>
        private Dictionary<Vector2Int, IMapEntity> _cachedMagicGates;

        /// <summary>
        /// The team whose view of the map every lookup uses. While the backing field is -1, it
        /// takes the Id of the first team in CurrentTeams and stores it. The facade must therefore
        /// already hold at least one team on first access, since First throws on an empty sequence.
        /// </summary>
        private int LookingTeamId
        {
            get
            {
                if (_lookingTeamId == -1)
                {
                    _lookingTeamId = _facade.Teams.CurrentTeams.First().Id;
                }

                return _lookingTeamId;
            }
        }
        /// <summary>
        /// -1 marks a team that has not been chosen yet; HandleNewTurn overwrites it.
        /// </summary>
        private int _lookingTeamId = -1;

        public AdventureRegionMapCache(ICommonAdventureFacade facade, IRegionNeighborLookup neighborLookup)
        {
            _facade = facade;
            _neighborLookup = neighborLookup;
        }

        /// <summary>
        /// Zenject calls this after construction. Without it HandleNewTurn never runs and the team
        /// stays whatever the first lazy read picked. Dispose removes the same handler so the
        /// facade's event no longer references this object.
        /// </summary>
        [Zenject.Inject]
        public void Init()
        {
            _facade.Commands.OnNewTurn += HandleNewTurn;
        }

        public void Dispose()
        {
            _facade.Commands.OnNewTurn -= HandleNewTurn;
        }

        /// <summary>
        /// Switches the viewing team to the first team listed in the new turn, so later queries use
        /// that team's view.
        /// </summary>
        private void HandleNewTurn(OnNewTurnPayload payload)
        {
            _lookingTeamId = payload.NewTurn.Teams.First().TeamId;
        }

        /// <summary>
        /// Checks door kinds in a fixed priority: hostile, gate, portal, blocker, then town wall
        /// gate, and the first match sets doorType. A commander only counts when its own Position
        /// equals the queried tile, not merely any tile GetAtPoint reports for it. A portal sets
        /// doorType to Portal but returns false.
        /// </summary>
        public bool IsRegionDoorPosition(Vector2Int position, out DoorType doorType)
        {
            ICommanderState commander;
            if (IsHostileDoor(position, out commander) && commander.Position == position)
            {
                doorType = DoorType.Hostile;
                return true;
            }
            
            IMapEntity entity;

            if (IsGateDoor(position, out entity))
            {
                doorType = DoorType.Gate;
                return true;
            }
            
            if (IsPortalDoor(position, out entity))
            {
                doorType = DoorType.Portal;
                return false;
            }
            
            if (IsBlockingDoor(position, out entity))
            {
                doorType = DoorType.Blocker;
                return true;
            }
            
            if (IsTownWallGateDoor(position, out entity))
            {
                doorType = DoorType.TownWallGate;
                return true;
            }

            doorType = DoorType.None;
            return false;
        }

        /// <summary>
        /// A tile can start a region if it is valid and either is a door tile or holds no blocking
        /// entity. For a commander the door tile must be its own Position. An entity does not block
        /// if it is destroyed after interaction or is not visible in game. Portals are not checked
        /// here, so a visible portal tile returns false through the entity rule.
        /// </summary>
        public bool IsValidStartPosition(Vector2Int position)
        {
            if (!IsValidPosition(position))
            {
                return false;
            }
            
            if (IsHostileDoor(position, out var commander))
            {
                return commander.Position == position;
            }
            
            if (IsGateDoor(position, out var door))
            {
                return true;
            }
            
            if (IsBlockingDoor(position, out door))
            {
                return true;
            }
            
            if (IsTownWallGateDoor(position, out door))
            {
                return true;
            }

            IMapEntity entity = _facade.MapEntities.GetAt(LookingTeamId, position);

            if (entity != null)
            {
                if (entity.DestroysAfterInteraction() || !entity.IsVisibleInGame) return true;

                return false;
            }

            return true;
        }

        /// <summary>
        /// Valid means the level accepts the tile as a static move destination for the looking team
        /// and GetWater returns 0 for it.
        /// </summary>
        public bool IsValidPosition(Vector2Int position)
        {
            return _facade.Level.IsValidMoveDestinationStatic(LookingTeamId, position) &&
                   _facade.Level.GetWater(position) == 0;
        }

        /// <summary>
        /// Decides whether two adjacent tiles belong to the same region. The target must be valid
        /// and within one elevation step of the source. Any gate, blocker or town wall gate at
        /// either end cuts the link, so those tiles stay outside regions and act as doors.
        /// </summary>
        public bool IsReachable(Vector2Int previousPosition, Vector2Int newPosition)
        {
            if (!IsValidPosition(newPosition))
            {
                return false;
            }

            if (!HasAcceptableElevationDifference(previousPosition, newPosition))
            {
                return false;
            }
            
            if (IsGateDoor(newPosition, out var door) || IsGateDoor(previousPosition, out door))
            {
                return false;
            }
            
            if (IsBlockingDoor(newPosition, out door) || IsBlockingDoor(previousPosition, out door))
            {
                return false;
            }
            
            if (IsTownWallGateDoor(newPosition, out door) || IsTownWallGateDoor(previousPosition, out door))
            {
                return false;
            }
            
            // Hostile door tiles link only to tiles of the same commander: a hostile tile next to
            // a non-hostile one fails, and so do tiles of two different commanders.
            bool previousHostileDoor = IsHostileDoor(previousPosition, out var previousCommander);
            bool newHostileDoor = IsHostileDoor(newPosition, out var newCommander);
            
            if (previousHostileDoor || newHostileDoor)
            {
                if (previousHostileDoor != newHostileDoor)
                {
                    return false;
                }
                
                if (previousCommander != newCommander)
                {
                    return false;
                }
            }
            
            // Applies the same entity rule as IsValidStartPosition, to the target tile only.
            var entity = _facade.MapEntities.GetAt(LookingTeamId, newPosition);

            if (entity != null)
            {
                if (entity.DestroysAfterInteraction() || !entity.IsVisibleInGame) return true;

                return false;
            }

            return true;
        }

        /// <summary>
        /// Orthogonal moves only need the elevation check. A diagonal move also needs at least one
        /// of the two shared corner tiles to be passable: from (2,3) to (3,4) it tries (3,3) and
        /// then (2,4). The validity of either endpoint is not checked here.
        /// </summary>
        public bool IsInteractable(Vector2Int previousPosition, Vector2Int newPosition)
        {
            if (!HasAcceptableElevationDifference(previousPosition, newPosition))
            {
                return false;
            }
            
            if (newPosition.x != previousPosition.x && newPosition.y != previousPosition.y)
            {
                Vector2Int diagonalCommonNeighbour = new Vector2Int(newPosition.x, previousPosition.y);

                if (IsInteractableDiagonalMove(previousPosition, newPosition, diagonalCommonNeighbour))
                {
                    return true;
                }
                
                diagonalCommonNeighbour = new Vector2Int(previousPosition.x, newPosition.y);
                
                if (IsInteractableDiagonalMove(previousPosition, newPosition, diagonalCommonNeighbour))
                {
                    return true;
                }

                return false;
            }

            return true;
        }

        /// <summary>
        /// The corner tile must be a static move destination, within one elevation step of both
        /// ends, and free of every door kind. Water is not checked here, unlike in IsValidPosition.
        /// </summary>
        private bool IsInteractableDiagonalMove(Vector2Int previousPosition, Vector2Int newPosition, Vector2Int commonNeighbour)
        {
            if (_facade.Level.IsValidMoveDestinationStatic(LookingTeamId, commonNeighbour) &&
                HasAcceptableElevationDifference(previousPosition, commonNeighbour) &&
                HasAcceptableElevationDifference(commonNeighbour, newPosition) &&
                !IsGateDoor(commonNeighbour, out _) &&
                !IsBlockingDoor(commonNeighbour, out _) &&
                !IsTownWallGateDoor(commonNeighbour, out _) &&
                !IsHostileDoor(commonNeighbour, out _))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// GetDoors uses this to decide whether to step onto a neighbour. Unlike IsReachable, it
        /// accepts door tiles of any kind, including portals and any commander, so the search
        /// reaches and records them. Other tiles pass under the same entity rule.
        /// </summary>
        private bool IsValidDoorConnection(Vector2Int previousPosition, Vector2Int newPosition)
        {
            if (!IsValidPosition(newPosition))
            {
                return false;
            }

            if (!HasAcceptableElevationDifference(previousPosition, newPosition))
            {
                return false;
            }
            
            if (IsHostileDoor(newPosition, out _))
            {
                return true;
            }
            
            if (IsGateDoor(newPosition, out var door))
            {
                return true;
            }
            
            if (IsPortalDoor(newPosition, out door))
            {
                return true;
            }
            
            if (IsBlockingDoor(newPosition, out door))
            {
                return true;
            }
            
            if (IsTownWallGateDoor(newPosition, out door))
            {
                return true;
            }

            var entity = _facade.MapEntities.GetAt(LookingTeamId, newPosition);

            if (entity != null)
            {
                if (entity.DestroysAfterInteraction() || !entity.IsVisibleInGame) return true;

                return false;
            }

            return true;
        }

        /// <summary>
        /// Elevations are bytes, so the subtraction happens in int and cannot wrap. Elevations 4
        /// and 5 differ by 1 and pass; 3 and 5 differ by 2 and fail.
        /// </summary>
        public bool HasAcceptableElevationDifference(Vector2Int previousPosition, Vector2Int newPosition)
        {
            byte previousElevation = _facade.Level.GetElevation(previousPosition);
            int newElevation = _facade.Level.GetElevation(newPosition);
            return Mathf.Abs(previousElevation - newElevation) <= 1;
        }

        /// <summary>
        /// Breadth-first search starting from the first tile of tiles; an empty set throws from
        /// First. Only positions inside tiles expand to their orthogonal neighbours. A neighbour
        /// outside the set is still dequeued and checked, so doors just past the border are
        /// collected. Invalid positions are neither checked nor expanded. door is set only if the
        /// starting tile is itself a door; otherwise it stays Door.Invalid.
        /// </summary>
        public HashSet<Door> GetDoors(HashSet<Vector2Int> tiles, out Door door)
        {
            door = Door.Invalid;
            
            Vector2Int startingPosition = tiles.First();
            HashSet<Vector2Int> validPositions = new HashSet<Vector2Int>(tiles);
            Queue<Vector2Int> frontier = new Queue<Vector2Int>();
            frontier.Enqueue(validPositions.First());
            HashSet<Vector2Int> visited = new HashSet<Vector2Int>();

            HashSet<Door> doors = new HashSet<Door>();

            while (frontier.Count > 0)
            {
                Vector2Int position = frontier.Dequeue();

                // The same tile can be enqueued more than once before it is dequeued, so
                // visited.Add returning false skips repeats.
                if (!visited.Add(position)) continue;

                if (IsValidPosition(position))
                {
                    // The else-if chain gives each tile at most one door kind, in the same
                    // priority as IsRegionDoorPosition.
                    if (IsHostileDoor(position, out var commander))
                    {
                        if (position == startingPosition)
                        {
                            door = Door.FromHostile(commander);
                        }

                        // Several tiles can belong to one commander or entity, so duplicates are
                        // filtered by type and Id before adding.
                        if (!ContainsDoor(doors, DoorType.Hostile, (uint)commander.Id))
                        {
                            doors.Add(Door.FromHostile(commander));
                        }
                    }
                    else if (IsGateDoor(position, out var gate))
                    {
                        if (position == startingPosition)
                        {
                            door = Door.FromGate(gate);
                        }
                        
                        if (!ContainsDoor(doors, DoorType.Gate, (uint)gate.Id))
                        {
                            doors.Add(Door.FromGate(gate));
                        }
                    }
                    else if (IsPortalDoor(position, out var portal))
                    {
                        if (position == startingPosition)
                        {
                            door = Door.FromPortal(portal);
                        }
                        
                        if (!ContainsDoor(doors, DoorType.Portal, (uint)portal.Id))
                        {
                            doors.Add(Door.FromPortal(portal));
                        }
                    }
                    else if (IsBlockingDoor(position, out var blocker))
                    {
                        if (position == startingPosition)
                        {
                            door = Door.FromBlocking(blocker);
                        }
                        
                        if (!ContainsDoor(doors, DoorType.Blocker, (uint)blocker.Id))
                        {
                            doors.Add(Door.FromBlocking(blocker));
                        }
                    }
                    else if (IsTownWallGateDoor(position, out var townWallGate))
                    {
                        if (position == startingPosition)
                        {
                            door = Door.FromTownWallGate(townWallGate);
                        }
                        
                        if (!ContainsDoor(doors, DoorType.TownWallGate, (uint)townWallGate.Id))
                        {
                            doors.Add(Door.FromTownWallGate(townWallGate));
                        }
                    }

                    if (validPositions.Contains(position))
                    {
                        Vector2Int[] allNeighbors = _neighborLookup.GetNeighbors(position, includeDiagonals: false);
                    
                        foreach (var neighbour in allNeighbors)
                        {
                            if(!visited.Contains(neighbour) &&
                                IsValidDoorConnection(position, neighbour))
                            {
                                frontier.Enqueue(neighbour);
                            }
                        }
                    }
                }
            }

            return doors;
        }

        /// <summary>
        /// Linear scan that matches DoorType and compares Hash with the Id passed in, so its cost
        /// grows with the number of doors already found.
        /// </summary>
        private bool ContainsDoor(HashSet<Door> doors, DoorType doorType, uint hash)
        {
            foreach (Door door in doors)
            {
                if (door.DoorType == doorType &&
                    door.Hash == hash)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// A tile is a hostile door when the commander found there for the looking team reports
        /// GetIsEmpty as true.
        /// </summary>
        private bool IsHostileDoor(Vector2Int position, out ICommanderState commander)
        {
            commander = _facade.Commanders.GetAtPoint(LookingTeamId, position);
            return commander != null && commander.GetIsEmpty();
        }

        /// <summary>
        /// Builds the gate cache on the first call, then answers by dictionary lookup; gate is null
        /// when the tile has no barrier gate.
        /// </summary>
        private bool IsGateDoor(Vector2Int position, out IMapEntity gate)
        {
            CreateMagicGateCacheIfNeeded();
            return _cachedMagicGates.TryGetValue(position, out gate);
        }

        /// <summary>
        /// This and the next two helpers each fetch the entity at the tile separately and differ
        /// only in the component they require.
        /// </summary>
        private bool IsPortalDoor(Vector2Int position, out IMapEntity portal)
        {
            portal = _facade.MapEntities.GetAt(LookingTeamId, position);
            return portal != null && portal.HasComponent<ITeleportComponent>();
        }
        
        private bool IsBlockingDoor(Vector2Int position, out IMapEntity blocker)
        {
            blocker = _facade.MapEntities.GetAt(LookingTeamId, position);
            return blocker != null && blocker.HasComponent<IStopSignComponent>();
        }
        
        private bool IsTownWallGateDoor(Vector2Int position, out IMapEntity townWallGate)
        {
            townWallGate = _facade.MapEntities.GetAt(LookingTeamId, position);
            return townWallGate != null && townWallGate.HasComponent<ITownWallGateComponent>();
        }

        /// <summary>
        /// Scans every Obstacle-category entity and keeps those whose magic gate component has
        /// isBarrier set. If two such entities share a Position, the later one wins.
        /// </summary>
        private void CreateMagicGateCacheIfNeeded()
        {
            if (_cachedMagicGates != null) return;
            
            _cachedMagicGates = new Dictionary<Vector2Int, IMapEntity>();
            var obstacles = _facade.MapEntities.GetAllWithinCategory(MapEntityCategory.Obstacle);

            foreach (var obstacle in obstacles)
            {
                if (obstacle.TryGetComponent<IMagicGateCommonComponent>(out var magicGate) 
                    && magicGate.isBarrier)
                {
                    _cachedMagicGates[obstacle.Position] = obstacle;
                }
            }
        }
    }
}
