/*
 * Caches, per team, a map from tile to the highest threat any of that team's non-empty commanders
 * poses there. Each map is built lazily by flood-filling every commander's movement range and is
 * reused until turn or death events drop it. GetThreatValueFor asks every living, non-neutral team
 * outside the asker's partnership and returns the largest value, or 0 when none reaches the tile.
 * The flood fill spends movement on static travel costs, jumps through teleporters the team can
 * use, and pads the area with up to two tiles past exhaustion. Initialize must run for the cache
 * to be invalidated; Dispose unsubscribes and empties it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Server.Gamestate;
using SongsOfConquest.Server.Gamestate.Facade;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Ai.Adventure
{
    public class AiThreatMapManager : IAiThreatMapManager, IDisposable
    {
        /// <summary>
        /// Once remaining reach is at or below zero, IsValid allows steps costing ExtraStepCost
        /// each until reach would pass -ExtraSteps. A commander left with 0 steps to -1, then -2,
        /// and further steps are refused, so the area grows by up to two tiles.
        /// </summary>
        private const int ExtraSteps = 2;
        private const float ExtraStepCost = 1f;
        /// <summary>
        /// Marker reach for blocked gates and interaction points. Such tiles stay in the area, but
        /// because the value is below InvalidReachThreshold the flood fill never expands from them.
        /// </summary>
        private const float InvalidReach = -1000f;
        private const float InvalidReachThreshold = InvalidReach + 1f;

        /// <summary>
        /// Diagonal offsets; the straight neighbours use Vector2Int's built-in directions.
        /// </summary>
        private readonly Vector2Int _upRight;
        private readonly Vector2Int _downRight;
        private readonly Vector2Int _downLeft;
        private readonly Vector2Int _upLeft;

        private IServerAdventureFacade _adventureFacade;
        private IThreatLevelUtility _threatLevelUtility;

        /// <summary>
        /// Team id to tile to threat. A missing team entry means stale or never built, and
        /// GetThreatValueOfTeam rebuilds it on the next query.
        /// </summary>
        private Dictionary<int, Dictionary<Vector2Int, float>> _threatValues;
        /// <summary>
        /// Refreshed only in CreateThreatValuesForTeam; read by the death handler and by IsValid to
        /// recognise neutral commanders.
        /// </summary>
        private int _neutralTeamId;

        public AiThreatMapManager(IServerAdventureFacade adventureFacade, IThreatLevelUtility threatLevelUtility)
        {
            _adventureFacade = adventureFacade;
            _threatLevelUtility = threatLevelUtility;
            _threatValues = new Dictionary<int, Dictionary<Vector2Int, float>>();
            _upRight = new Vector2Int(1, 1);
            _downRight = new Vector2Int(1, -1);
            _downLeft = new Vector2Int(-1, -1);
            _upLeft = new Vector2Int(-1, 1);
        }

        /// <summary>
        /// Zenject calls this [Inject] method after construction. Without it, turns and deaths
        /// would never invalidate the cache.
        /// </summary>
        [Inject]
        public void Initialize()
        {
            _adventureFacade.Commands.OnNewTurn += HandleNewTurn;
            _adventureFacade.Commands.OnCommanderInternalStateChanged += HandleCommanderInternalStateChanged;
        }

        public void Dispose()
        {
            _adventureFacade.Commands.OnNewTurn -= HandleNewTurn;
            _adventureFacade.Commands.OnCommanderInternalStateChanged -= HandleCommanderInternalStateChanged;
            _threatValues.Clear();
        }

        /// <summary>
        /// Only teams listed in the new turn lose their cached map; other teams' maps are
        /// untouched.
        /// </summary>
        private void HandleNewTurn(OnNewTurnPayload payload)
        {
            foreach (var teamdata in payload.NewTurn.Teams)
            {
                // we only dirty the values of teams because there influence area might have changed
                _threatValues.Remove(teamdata.TeamId);
            }
        }

        /// <summary>
        /// Only deaths invalidate here. A dead neutral commander clears every team's map, and a
        /// dead non-empty commander of another team drops only its own team's map. A dead empty
        /// commander changes nothing, since empty commanders are skipped when a map is built.
        /// </summary>
        private void HandleCommanderInternalStateChanged(ICommanderState commander)
        {
            if (!commander.IsAlive)
            {
                if (commander.TeamId == _neutralTeamId)
                {
                    // since neutrals are used for all players to know how they can move we need to pessimistically dirty all threatvalues
                    _threatValues.Clear();
                }
                else
                {
                    if (!commander.GetIsEmpty())
                    {
                        _threatValues.Remove(commander.TeamId);
                    }
                }
            }
        }

        /// <summary>
        /// Example: enemy teams B and C reach the tile with 3 and 5, while allied team D reaches it
        /// with 8. D is skipped, so 5 is returned. A tile no enemy reaches yields 0.
        /// </summary>
        public float GetThreatValueFor(int askingTeamId, Vector2Int position)
        {
            var highestThreatValue = 0f;
            var allies = _adventureFacade.Teams.GetPartnershipByTeamId(askingTeamId).TeamsInPartnership;

            foreach (var team in _adventureFacade.Teams.All)
            {
                // it's significantly simpler to loop through the board using the team id's because then no logic needs to be added to handle state
                // changes for commanders that would shift their team data from one team to another in the context of neutral commanders.
                // so we just leave it up to the logic in GetThreatValueForTeam
                if (team.IsAlive && !team.GetIsNeutral() && !allies.Contains(team.Id))
                {
                    var teamValue = GetThreatValueOfTeam(team.Id, position);
                    highestThreatValue = Math.Max(highestThreatValue, teamValue);
                }
            }
            return highestThreatValue;
        }

        private float GetThreatValueOfTeam(int teamId, Vector2Int position)
        {
            // Null or neutral teams return 0 without creating a cache entry, so they are looked up
            // again on every query.
            if (!_threatValues.ContainsKey(teamId))
            {
                var team = _adventureFacade.Teams.Get(teamId);
                if (team == null || team.GetIsNeutral())
                {
                    return 0f;
                }
                CreateThreatValuesForTeam(team);
            }
            // Tiles outside every commander's area have no entry and read as 0.
            if (!_threatValues[teamId].TryGetValue(position, out var value))
            {
                return 0f;
            }
            return value;
        }

        /// <summary>
        /// The empty dictionary is registered before it is filled. A teleporter is used only if
        /// this team may interact with it and it reports targets. Each of its interaction points
        /// then maps to those targets, so the flood fill jumps to the targets from such a point.
        /// </summary>
        private void CreateThreatValuesForTeam(ITeamState team)
        {
            _neutralTeamId = _adventureFacade.Teams.GetNeutralTeamId;
            var dictToAdd = new Dictionary<Vector2Int, float>();
            _threatValues[team.Id] = dictToAdd;
            var teleportersLookup = _adventureFacade.MapEntities.GetAllTeleportIdentifiersAndLocations();
            var teleporterData = new Dictionary<Vector2Int, TeleportInteractionResult[]>();
            foreach (var teleporter in _adventureFacade.MapEntities.GetAllEntitiesWithComponent<ITeleportComponent>())
            {
                if (teleporter.TryGetComponent<ITeleportComponent>(out var teleportComponent) &&
                    teleporter.TryGetComponent<IInteractableComponent>(out var teleporterInteractionComponent) &&
                    _adventureFacade.MapEntities.CanTeamInteractWithMapEntity(team.Id, teleporter) &&
                    teleportComponent.TryGetTargets(out var teleportResults, team.Id))
                {
                    foreach (var point in teleporterInteractionComponent.CalculatedInteractionPoints)
                    {
                        teleporterData[point] = teleportResults;
                    }
                }
            }
            foreach (var commander in _adventureFacade.Commanders.GetForTeam(team.Id, false, false))
            {
                if (commander.GetIsEmpty())
                {
                    continue;
                }
                // Threat is computed once per commander from its own troops and then stamped onto
                // every tile of its area.
                var threatValue = _threatLevelUtility.GetThreatValue(commander, _adventureFacade.Troops.GetForCommander(commander.Id), null, 1f);
                var area = GetThreatAreaFloodFill(commander, teleporterData, teleportersLookup);
                foreach (var point in area)
                {
                    // A tile covered by several commanders keeps the largest of their threat
                    // values, not the sum.
                    var currentValue = dictToAdd.TryGetValue(point, out var v) ? v : 0f;
                    dictToAdd[point] = Math.Max(threatValue, currentValue);
                }
            }
        }
        /// <summary>
        /// A tile is processed again only when it is reached with strictly more remaining reach
        /// than before, so a cheaper route found later can still extend the area. Every dequeued
        /// tile ends up in the result, including tiles entered with InvalidReach. Teleporter
        /// identifier locations are also added, without being expanded from.
        /// </summary>
        private IEnumerable<Vector2Int> GetThreatAreaFloodFill(ICommanderState commander, Dictionary<Vector2Int, TeleportInteractionResult[]> teleporterData, IReadOnlyDictionary<string, Vector2Int> teleporterLookup)
        {
            var foundPositions = new HashSet<Vector2Int>();
            var reachPerPosition = new Dictionary<Vector2Int, float>();
            var queue = new Queue<(Vector2Int position, float reacheddreach)>();
            queue.Enqueue((commander.Position, commander.Stats.Movement.GetValue()));
            while (queue.TryDequeue(out var dequeued))
            {
                if (!foundPositions.Add(dequeued.position))
                {
                    // we have already touched this position and it had a larger reach
                    if (reachPerPosition[dequeued.position] >= dequeued.reacheddreach)
                    {
                        continue;
                    }
                    // otherwise we need to reassing the reach but also still process it
                    reachPerPosition[dequeued.position] = dequeued.reacheddreach;
                }
                else
                {
                    reachPerPosition.Add(dequeued.position, dequeued.reacheddreach);
                }
                // Tiles marked with InvalidReach are kept but not expanded.
                if (dequeued.reacheddreach < InvalidReachThreshold)
                {
                    continue;
                }
                // A teleporter interaction point leads only to its targets. Each target is queued
                // with the same reach at no cost, and the point's straight and diagonal neighbours
                // are not explored.
                if (teleporterData.TryGetValue(dequeued.position, out var teleportResults))
                {
                    foreach (var teleportResult in teleportResults)
                    {
                        if (teleporterLookup.TryGetValue(teleportResult.identifier, out var identifierLocation))
                        {
                            // TryAdd keeps any existing reach for the identifier location. Because
                            // the location is already in foundPositions, a later visit there is
                            // compared against that value.
                            foundPositions.Add(identifierLocation);
                            reachPerPosition.TryAdd(identifierLocation, dequeued.reacheddreach);
                        }
                        queue.Enqueue((teleportResult.location, dequeued.reacheddreach));
                    }
                }
                else
                {
                    var straightN = false;
                    var straightS = false;
                    var straightE = false;
                    var straightW = false;
                    // we need to evaluate diagonals using vertical / horizontal walkability to be able to determine if a diagonal can be travelled 
                    // through or if it is an artificial block (think L-walls that can't be walked through) that should block the threat area
                    if (IsValid(dequeued.position, dequeued.position + Vector2Int.up, commander, dequeued.reacheddreach, false, teleporterData, out var reachValuePostUp))
                    {
                        straightN = true;
                        queue.Enqueue((dequeued.position + Vector2Int.up, reachValuePostUp));
                    }
                    if (IsValid(dequeued.position, dequeued.position + Vector2Int.right, commander, dequeued.reacheddreach, false, teleporterData, out var reachValuePostRight))
                    {
                        straightE = true;
                        queue.Enqueue((dequeued.position + Vector2Int.right, reachValuePostRight));
                    }
                    if (IsValid(dequeued.position, dequeued.position + Vector2Int.down, commander, dequeued.reacheddreach, false, teleporterData, out var reachValuePostDown))
                    {
                        straightS = true;
                        queue.Enqueue((dequeued.position + Vector2Int.down, reachValuePostDown));
                    }
                    if (IsValid(dequeued.position, dequeued.position + Vector2Int.left, commander, dequeued.reacheddreach, false, teleporterData, out var reachValuePostLeft))
                    {
                        straightW = true;
                        queue.Enqueue((dequeued.position + Vector2Int.left, reachValuePostLeft));
                    }
                    // Each diagonal is tried only if at least one of the two straight steps
                    // sharing its direction succeeded.
                    if (straightN || straightE)
                    {
                        if (IsValid(dequeued.position, dequeued.position + _upRight, commander, dequeued.reacheddreach, true, teleporterData, out var reachValuePostUpRight))
                        {
                            queue.Enqueue((dequeued.position + _upRight, reachValuePostUpRight));
                        }
                    }
                    if (straightS || straightE)
                    {
                        if (IsValid(dequeued.position, dequeued.position + _downRight, commander, dequeued.reacheddreach, true, teleporterData, out var reachValuePostDownRight))
                        {
                            queue.Enqueue((dequeued.position + _downRight, reachValuePostDownRight));
                        }
                    }
                    if (straightS || straightW)
                    {
                        if (IsValid(dequeued.position, dequeued.position + _downLeft, commander, dequeued.reacheddreach, true, teleporterData, out var reachValuePostDownLeft))
                        {
                            queue.Enqueue((dequeued.position + _downLeft, reachValuePostDownLeft));
                        }
                    }
                    if (straightN || straightW)
                    {
                        if (IsValid(dequeued.position, dequeued.position + _upLeft, commander, dequeued.reacheddreach, true, teleporterData, out var reachValuePostUpLeft))
                        {
                            queue.Enqueue((dequeued.position + _upLeft, reachValuePostUpLeft));
                        }
                    }
                }
            }
            return foundPositions;
        }

        /// <summary>
        /// Decides whether a step to `to` is allowed and puts the reach left after it in postReach.
        /// Checks run in order: spent extra steps, elevation, a neutral commander on the tile at
        /// Worthy threat or above, then tile cost. Blocked locations end the step early with
        /// InvalidReach.
        /// </summary>
        private bool IsValid(Vector2Int from, Vector2Int to, ICommanderState commander, float reach, bool isDiagonal, Dictionary<Vector2Int, TeleportInteractionResult[]> teleporterData, out float postReach)
        {
            postReach = reach;
            // Reach at or below -2 means both extra steps are spent.
            if (reach <= -ExtraSteps)
            {
                return false;
            }
            // Captured before any cost is subtracted. When true, the cost computed below is
            // discarded and the step costs exactly ExtraStepCost.
            var commanderCanDoExtraSteps = reach <= 0f;
            if (!_adventureFacade.Level.HasValidElevationDifference(from, to))
            {
                // not reachable due to ramps
                return false;
            }
            var enemyAtPosition = _adventureFacade.Commanders.GetAtPoint(commander.TeamId, to);
            if (enemyAtPosition?.TeamId == _neutralTeamId && _adventureFacade.Commanders.GetThreatLevel(enemyAtPosition.Id, commander.Id).threatLevel >= ThreatLevel.Worthy)
            {
                // we can't squish around these
                return false;
            }
            // Teleporter interaction points cost 0.5 regardless of terrain, and the static travel
            // cost below is not applied to them.
            if (teleporterData.ContainsKey(to))
            {
                // teleporters are cheap tiles because we evaluate them anyway
                var teleporterCost = 0.5f;
                if (teleporterCost > postReach && postReach >= 0.5f)
                {
                    postReach = 0f;
                }
                else
                {
                    postReach -= teleporterCost;
                }
            }
            else
            {
                var entityAtPosition = _adventureFacade.MapEntities.GetAt(commander.TeamId, to);
                if (entityAtPosition != null)
                {
                    // threat maps can use these as immediately walkable because the threat areas are based purely on formular and then
                    // adjusted based on reachability map stages
                    if (entityAtPosition.Category == MapEntityCategory.Location || entityAtPosition.Category == MapEntityCategory.Artifact)
                    {
                        // Location and artifact tiles cost 0.5 here, and the static travel cost
                        // after this block is subtracted from them as well.
                        var locationCost = 0.5f;
                        if (locationCost > postReach && postReach >= 0.5f)
                        {
                            postReach = 0f;
                        }
                        else
                        {
                            postReach -= locationCost;
                        }
                    }
                    else if (entityAtPosition.TryGetComponent<ILocationComponent>(out var locationComponent))
                    {
                        // For a blocked location, three kinds of tile are accepted with
                        // InvalidReach so they join the area as dead ends: a gate tile, one of the
                        // entity's interaction points, or the entity's own position when it has no
                        // interactable component. Any other tile of it is rejected.
                        if (locationComponent.IsBlockedFor(commander.TeamId))
                        {
                            // gates and entity's that determine their block position by other means we'll treat as a valid step towards a potential breach
                            // for efficiency reasons we evaluate one time, but the actual start of the pathfinder will take care of properly finding a free
                            // step adjecent to the block
                            if (entityAtPosition.HasComponent<ITownWallGateComponent>())
                            {
                                postReach = InvalidReach;
                                return true;
                            }
                            if (entityAtPosition.TryGetComponent<IInteractableComponent>(out var interactableComponent))
                            {
                                if (interactableComponent.CalculatedInteractionPoints.Contains(to))
                                {
                                    postReach = InvalidReach;
                                    return true;
                                }
                            }
                            else if (entityAtPosition.Position == to)
                            {
                                postReach = InvalidReach;
                                return true;
                            }
                            return false;
                        }
                    }
                }
                // Diagonal steps cost 1.4 times the tile's static cost; an infinite cost marks an
                // impassable tile.
                var travelCost = _adventureFacade.Level.GetStaticTravelCost(commander.TeamId, to) * (isDiagonal ? 1.4f : 1f);
                if (float.IsInfinity(travelCost))
                {
                    return false;
                }
                // A step that costs more than is left, while at least 0.5 remains, ends at exactly
                // 0 instead of going negative. Example: reach 1.2 on a diagonal onto a cost-1 tile
                // costs 1.4 > 1.2, so postReach is 0, which then allows two extra steps.
                if (travelCost > postReach && postReach >= 0.5f)
                {
                    postReach = 0f;
                }
                else
                {
                    postReach -= travelCost;
                }
            }
            // as a calculation we will extend the borders of the area by the amount of steps a commander is likely to deviate from the pure formular
            // based on the unpredictable variations in how they are shortened by pathfinder
            if (commanderCanDoExtraSteps)
            {
                // Example: from reach 0 this gives -1, and from -1 it gives -2, after which the
                // reach check at the top refuses further steps.
                postReach = reach - ExtraStepCost;
                return true;
            }
            // Example: reach 0.3 onto a cost-1 tile gives -0.7, which becomes -1, so one extra
            // step remains.
            if (postReach < 0f)
            {
                // a commander that has run out of movement continues from -1, leaving room for the extra steps
                postReach = -1f;
            }
            return true;
        }
    }
}
