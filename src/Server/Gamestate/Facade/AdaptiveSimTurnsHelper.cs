/*
 * Builds the turn order for one adventure round, letting living human teams share a simultaneous
 * turn. Each living human team starts in its own group. Three passes then merge groups: partners
 * on different clients, teams with mutual non-aggression pacts, and groups on different clients
 * whose estimated reachable areas never overlap. A team's reachable area is a flood fill from each
 * of its commanders over walkable cells and teleporters, plus padded boxes around its towns and
 * settlements, cached per team for the round. The merged groups are queued first, then one turn
 * per dead human team, one per AI team, and the neutral team last.
 */
using Fennelia.Pathfinding.Cost;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace SongsOfConquest.Server.Gamestate.Facade
{
    /// <summary>
    /// Holds per-round caches that CreateAdaptiveSimultaneousTurnStyle resets at its start, so one
    /// instance can be reused across rounds.
    /// </summary>
    public class AdaptiveSimTurnsHelper
    {
        /// <summary>
        /// Extra reach added to a commander's movement stat before the flood fill, so the area
        /// reaches a little past one turn of movement; movement 10 starts the fill at reach 12.
        /// </summary>
        private const float CommanderMovementPadding = 2f;
        /// <summary>
        /// Cells of margin added on every side of owned towns and settlements.
        /// </summary>
        private const int PaddingAroundMapEntities = 2;
        private const float TeleporterExitPadding = 2f;

        /// <summary>
        /// Diagonal step offsets. Each one is tried only when one of the two cardinal steps beside
        /// it was valid from the same cell.
        /// </summary>
        private readonly Vector2Int _upRight;
        private readonly Vector2Int _downRight;
        private readonly Vector2Int _downLeft;
        private readonly Vector2Int _upLeft;
        private readonly IServerAdventureFacade _adventureFacade;
        /// <summary>
        /// Read by IsValid to stop the fill at cells holding a neutral commander; it is refreshed
        /// at the start of every turn-order build.
        /// </summary>
        private int _neutralTeamId;
        /// <summary>
        /// Influence per team id, filled lazily by GetInfluenceForTeam. A team's area is computed
        /// at most once per build, even though it is compared against many groups.
        /// </summary>
        private Dictionary<int, ISet<Vector2Int>> _influenceCache;
        /// <summary>
        /// Maps teleporter interaction cells to their targets for the team whose influence was
        /// computed last. CalculateInfluence rebuilds it before flooding, because teleporter access
        /// depends on the team.
        /// </summary>
        private Dictionary<Vector2Int, TeleportInteractionResult[]> _teleporterData;

        public AdaptiveSimTurnsHelper(IServerAdventureFacade adventureFacade)
        {
            _adventureFacade = adventureFacade;
            _influenceCache = new();
            _teleporterData = new();

            _upRight = new(1, 1);
            _downRight = new(1, -1);
            _downLeft = new(-1, -1);
            _upLeft = new(-1, 1);
        }

        public void CreateAdaptiveSimultaneousTurnStyle(AdventureRound round)
        {
            // Must be set before any influence is computed, since IsValid compares commanders
            // against it.
            _neutralTeamId = _adventureFacade.Teams.GetNeutralTeamId;

            // Both caches hold positions from the previous build and must be emptied before new
            // groups are compared.
            _influenceCache.Clear();
            _teleporterData.Clear();

            // Create one group for each human player that is alive - in correct order of their id
            List<ISet<ITeamState>> simTurnGroups = new();
            foreach (ITeamState team in _adventureFacade.Teams.All.Where(t => t.IsAlive && t.IsHumanPlayer()).OrderBy(t => t.Id))
            {
                simTurnGroups.Add(new HashSet<ITeamState>() { team });
            }

            // Each pass works on the groups left by the pass before, so later passes can merge
            // groups that already hold several teams.
            MergeSimTurnGroupsBasedOnPartnership(simTurnGroups);
            MergeSimTurnGroupsBasedOnNonAggressionPacts(simTurnGroups);
            MergeSimTurnGroupsThatCantReachEachOther(simTurnGroups);

            // Add the created sim turn groups to round.TurnQueue
            foreach (ISet<ITeamState> simTurnGroup in simTurnGroups)
            {
                // One turn holds every team of the group, so those teams act at the same time.
                AdventureTurn turn = new();

                foreach (ITeamState team in simTurnGroup)
                {
                    turn.Teams.Add(new()
                    {
                        IsAlive = team.IsAlive,
                        TeamId = team.Id
                    });
                }

                round.TurnQueue.Add(turn);
            }

            // Add one turn for each dead human player - in correct order of their id
            foreach (ITeamState team in _adventureFacade.Teams.All.Where(t => !t.IsAlive && t.IsHumanPlayer()).OrderBy(t => t.Id))
            {
                // Dead human teams are never merged; each gets a single-team turn after all
                // groups.
                round.TurnQueue.Add(CreateTurnForTeam(team));
            }

            // Add one turn for each ai player - in correct order of their id
            foreach (ITeamState team in _adventureFacade.Teams.All.Where(t => t.IsAiPlayer()).OrderBy(t => t.Id))
            {
                round.TurnQueue.Add(CreateTurnForTeam(team));
            }

            // Add neutral team to the end of the turn queueue
            round.TurnQueue.Add(CreateTurnForTeam(_adventureFacade.Teams.GetNeutralTeam()));
        }

        /// <summary>
        /// Merges partner groups that share no client. For example, with groups {1},{2},{3}, and
        /// teams 1 and 3 as partners on clients 10 and 11, group {2} is skipped and {3} is folded
        /// in, leaving {1,3},{2}.
        /// </summary>
        private void MergeSimTurnGroupsBasedOnPartnership(IList<ISet<ITeamState>> simTurnGroups)
        {
            // Step 1: Merge lists that are teammates and on different clients
            for (int a = 0; a < simTurnGroups.Count - 1; a++)
            {
                // The partnership is looked up through whichever member the set yields first.
                // Before this pass every group is a single team, so group a starts from that
                // team's partnership.
                int[] teamsInGroupPartnership = _adventureFacade.Teams.GetPartnershipByTeamId(simTurnGroups[a].First().Id).TeamsInPartnership;

                // A partnership of one team has nobody to merge with.
                if (teamsInGroupPartnership.Length > 1)
                {
                    // Clients already in group a. It grows with each merge, so a later partner on
                    // a client that is already used stays in its own group.
                    HashSet<int> clientsInGroup = simTurnGroups[a].Select(t => _adventureFacade.Teams.GetClientForTeam(t.Id)).ToHashSet();

                    for (int b = a + 1; b < simTurnGroups.Count;)
                    {
                        bool groupMerged = false;

                        // Group b is merged only if every team in it belongs to the partnership.
                        if (simTurnGroups[b].All(t => teamsInGroupPartnership.Contains(t.Id)))
                        {
                            HashSet<int> clientsInOtherGroup = simTurnGroups[b].Select(t => _adventureFacade.Teams.GetClientForTeam(t.Id)).ToHashSet();

                            if (!clientsInGroup.Overlaps(clientsInOtherGroup))
                            {
                                // If they are partners on different clients, we will merge the groups together
                                simTurnGroups[a].UnionWith(simTurnGroups[b]);
                                // After RemoveAt, the next group slides into index b, so b is
                                // advanced only when no merge happened.
                                simTurnGroups.RemoveAt(b);

                                clientsInGroup.UnionWith(clientsInOtherGroup);

                                groupMerged = true;
                            }
                        }

                        if (!groupMerged)
                        {
                            b++;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Merges any two groups whose teams all hold mutual pacts. Unlike the other two passes,
        /// this one does not check clients.
        /// </summary>
        private void MergeSimTurnGroupsBasedOnNonAggressionPacts(IList<ISet<ITeamState>> simTurnGroups)
        {
            // Step 2: Merge teams that have bilateral NAP agreements -- for now its a merge regardless of each other
            for (int a = 0; a < simTurnGroups.Count - 1; a++)
            {
                for (int b = a + 1; b < simTurnGroups.Count;)
                {
                    if (AllTeamsInNonAggressionPact(simTurnGroups[a], simTurnGroups[b]))
                    {
                        simTurnGroups[a].UnionWith(simTurnGroups[b]);
                        simTurnGroups.RemoveAt(b);
                    }
                    else
                    {
                        b++;
                    }
                }
            }
        }

        /// <summary>
        /// Every pair across the two groups must report both flags true; the first pair that fails
        /// returns false.
        /// </summary>
        private bool AllTeamsInNonAggressionPact(ISet<ITeamState> simTurnGroupA, ISet<ITeamState> simTurnGroupB)
        {
            foreach (ITeamState team1 in simTurnGroupA)
            {
                foreach (ITeamState team2 in simTurnGroupB)
                {
                    _adventureFacade.Teams.GetNonAggressionPactStatus(team1.Id, team2.Id, out bool team1IsSelfPolicy, out bool team2IsOtherPolicy);

                    if (!team1IsSelfPolicy || !team2IsOtherPolicy)
                        return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Merges groups that sit on different clients and whose estimated reachable areas share no
        /// cell. Merging grows group a, so later groups must clear the influence of every team
        /// already in it.
        /// </summary>
        private void MergeSimTurnGroupsThatCantReachEachOther(IList<ISet<ITeamState>> simTurnGroups)
        {
            // Step 3: Merge lists if they can't reach each other or at least run into each other anyway and if they at least are on different clients
            for (int a = 0; a < simTurnGroups.Count - 1; a++)
            {
                HashSet<int> clientsInGroup = simTurnGroups[a].Select(t => _adventureFacade.Teams.GetClientForTeam(t.Id)).ToHashSet();

                for (int b = a + 1; b < simTurnGroups.Count;)
                {
                    HashSet<int> clientsInOtherGroup = simTurnGroups[b].Select(t => _adventureFacade.Teams.GetClientForTeam(t.Id)).ToHashSet();

                    // If they are on different clients AND not within one another's spheres of influence, we merge the groups together
                    if (!clientsInGroup.Overlaps(clientsInOtherGroup)
                        && !GroupsHaveOverlappingInfluence(simTurnGroups[a], simTurnGroups[b]))
                    {
                        simTurnGroups[a].UnionWith(simTurnGroups[b]);
                        simTurnGroups.RemoveAt(b);

                        // Keeps the client set in step with the merged group so later candidates
                        // are checked against all of its clients.
                        clientsInGroup.UnionWith(clientsInOtherGroup);
                    }
                    else
                    {
                        b++;
                    }
                }
            }
        }

        /// <summary>
        /// Compares the influence of every team in one group with every team in the other, and
        /// returns true on the first shared cell.
        /// </summary>
        private bool GroupsHaveOverlappingInfluence(ISet<ITeamState> group1, ISet<ITeamState> group2)
        {
            foreach (ITeamState team1 in group1)
            {
                foreach (ITeamState team2 in group2)
                {
                    if (GetInfluenceForTeam(team1.Id).Overlaps(GetInfluenceForTeam(team2.Id)))
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Computes a team's influence on first request and reuses it for the rest of the build.
        /// </summary>
        private ISet<Vector2Int> GetInfluenceForTeam(int teamId)
        {
            if (_influenceCache.TryGetValue(teamId, out ISet<Vector2Int> influence))
            {
                return influence;
            }
            else
            {
                ISet<Vector2Int> newInfluence = CalculateInfluence(teamId);
                _influenceCache[teamId] = newInfluence;
                return newInfluence;
            }
        }

        /// <summary>
        /// Collects the cells a team could plausibly touch next turn: its commanders' flood fills
        /// plus padded areas around its owned towns and settlements. The result is a fresh HashSet,
        /// so overlapping contributions add no duplicates.
        /// </summary>
        private ISet<Vector2Int> CalculateInfluence(int teamId)
        {
            HashSet<Vector2Int> influence = new();

            // The table from the previous team is discarded. A teleporter usable by that team may
            // not be usable by this one.
            _teleporterData.Clear();
            // Find teleporter cells
            List<IMapEntity> cachedTeleporters = _adventureFacade.MapEntities.GetAllEntitiesWithComponent<ITeleportComponent>().ToList();
            foreach (IMapEntity teleporter in cachedTeleporters)
            {
                // A teleporter counts only if it has both components, this team may interact with
                // it, and it yields targets for this team.
                if (teleporter.TryGetComponent<ITeleportComponent>(out ITeleportComponent teleport) 
                    && teleporter.TryGetComponent<IInteractableComponent>(out IInteractableComponent interactable)
                    && _adventureFacade.MapEntities.CanTeamInteractWithMapEntity(teamId, teleporter)
                    && teleport.TryGetTargets(out TeleportInteractionResult[] targets, teamId))
                {
                    foreach (Vector2Int point in interactable.CalculatedInteractionPoints)
                    {
                        // Every interaction cell of the teleporter points at the same targets. If
                        // two teleporters share a cell, the one enumerated later wins.
                        _teleporterData[point] = targets;
                    }
                }
            }

            // Run BFS from all of the commanders, building out the possible exit points, adding teleporters that are accessed by flood fill
            foreach (ICommanderState commander in _adventureFacade.Commanders.GetForTeam(teamId))
            {
                // Each commander floods independently from its own position and reach, and the
                // areas are unioned.
                influence.UnionWith(InfluenceFloodFill(commander));
            }

            // Add influence around towns and settlements
            foreach (IMapEntity town in _adventureFacade.MapEntities.GetAllOwnedEntitiesWithinCategory(teamId, MapEntityCategory.Town))
            {
                AddInfluenceAroundMapEntity(town, PaddingAroundMapEntities, influence);
            }

            foreach (IMapEntity settlement in _adventureFacade.MapEntities.GetAllOwnedEntitiesWithinCategory(teamId, MapEntityCategory.Settlement))
            {
                AddInfluenceAroundMapEntity(settlement, PaddingAroundMapEntities, influence);
            }

            return influence;
        }

        /// <summary>
        /// Runs a breadth-first flood from the commander's cell, carrying the reach left after
        /// paying travel costs. A cell is expanded again only when it is reached with strictly more
        /// reach than before.
        /// </summary>
        private ISet<Vector2Int> InfluenceFloodFill(ICommanderState commander)
        {
            HashSet<Vector2Int> influence = new();
            // Every cell added to influence also gets an entry here, so the indexer lookup on
            // revisits below always finds a value.
            Dictionary<Vector2Int, float> visitedLocationReach = new();
            Queue<(Vector2Int, float)> nextLocations = new();

            // Starting reach is movement plus padding; a commander with movement 6 starts at 8.
            nextLocations.Enqueue((commander.Position, commander.Stats.Movement.GetValue() + CommanderMovementPadding));

            while (nextLocations.TryDequeue(out (Vector2Int position, float reach) current))
            {
                // Add fails for a cell already seen. The stored reach then decides whether this
                // arrival is better and worth expanding again.
                if (!influence.Add(current.position))
                {
                    // This location has already been visited, with a shorter or equal path
                    if (visitedLocationReach[current.position] >= current.reach)
                        continue;

                    // This location has already been visited, but with an improved path available
                    visitedLocationReach[current.position] = current.reach;
                }
                else
                {
                    visitedLocationReach.Add(current.position, current.reach);
                }

                TeleportInteractionResult[] teleporterTargets;
                // On a teleporter interaction cell, the commander jumps instead of walking, so no
                // neighbours of this cell are tried.
                if (_teleporterData.TryGetValue(current.position, out teleporterTargets))
                {
                    IReadOnlyDictionary<string, Vector2Int> teleporIdentifiers = _adventureFacade.MapEntities.GetAllTeleportIdentifiersAndLocations();
                    foreach (TeleportInteractionResult target in teleporterTargets)
                    {
                        if (teleporIdentifiers.TryGetValue(target.identifier, out Vector2Int location))
                        {
                            // The teleporter's own location counts as influenced. Its reach is
                            // stored only if none is recorded yet, so a cheaper walked path is not
                            // overwritten.
                            influence.Add(location);
                            // This location path will be that of whatever other location we are traveling from, TryAdd since another path could have come to this location with less walking cost
                            visitedLocationReach.TryAdd(location, current.reach);
                        }

                        // Each target exit is queued with the reach unchanged, so passing through
                        // a teleporter costs nothing.
                        nextLocations.Enqueue((target.location, current.reach));
                    }

                    continue;
                }

                // Cardinal directions
                bool upValid = false;
                bool downValid = false;
                bool leftValid = false;
                bool rightValid = false;

                // The cardinal results recorded here gate the diagonals below. A diagonal is tried
                // only if a cardinal step next to it was valid, so the fill cannot slip diagonally
                // between two blocked cells.
                if (IsValid(current.position, current.position + Vector2Int.up, commander.TeamId, current.reach, false, out float remainingReach))
                {
                    upValid = true;
                    nextLocations.Enqueue((current.position + Vector2Int.up, remainingReach));
                }
                if (IsValid(current.position, current.position + Vector2Int.right, commander.TeamId, current.reach, false, out remainingReach))
                {
                    rightValid = true;
                    nextLocations.Enqueue((current.position + Vector2Int.right, remainingReach));
                }
                if (IsValid(current.position, current.position + Vector2Int.down, commander.TeamId, current.reach, false, out remainingReach))
                {
                    downValid = true;
                    nextLocations.Enqueue((current.position + Vector2Int.down, remainingReach));
                }
                if (IsValid(current.position, current.position + Vector2Int.left, commander.TeamId, current.reach, false, out remainingReach))
                {
                    leftValid = true;
                    nextLocations.Enqueue((current.position + Vector2Int.left, remainingReach));
                }

                // Diagonal directions
                if ((upValid || rightValid) && IsValid(current.position, current.position + _upRight, commander.TeamId, current.reach, true, out remainingReach))
                {
                    nextLocations.Enqueue((current.position + _upRight, remainingReach));
                }
                if ((downValid || rightValid) && IsValid(current.position, current.position + _downRight, commander.TeamId, current.reach, true, out remainingReach))
                {
                    nextLocations.Enqueue((current.position + _downRight, remainingReach));
                }
                if ((downValid || leftValid) && IsValid(current.position, current.position + _downLeft, commander.TeamId, current.reach, true, out remainingReach))
                {
                    nextLocations.Enqueue((current.position + _downLeft, remainingReach));
                }
                if ((upValid || leftValid)
                    && IsValid(current.position, current.position + _upLeft, commander.TeamId, current.reach, true, out remainingReach))
                {
                    nextLocations.Enqueue((current.position + _upLeft, remainingReach));
                }
            }

            return influence;
        }

        /// <summary>
        /// Decides whether one step from a cell to a neighbour is possible and returns the reach
        /// left after it. The step fails on a too-large elevation change, a neutral commander, a
        /// location blocked for the team, or a cost larger than the reach.
        /// </summary>
        private bool IsValid(Vector2Int from, Vector2Int to, int teamId, float reach, bool isDiagonal, out float postReach)
        {
            // Assigned first so the out value is set on every early false return; callers use it
            // only when the method returns true.
            postReach = reach;

            // Cannot go up or down more than a level from the current position
            if (!_adventureFacade.Level.HasValidElevationDifference(from, to))
                return false;

            // Cannot pass through a point occupied by a neutral commander
            if (_adventureFacade.Commanders.GetAtPoint(teamId, to)?.TeamId == _neutralTeamId)
                return false;

            // Teleporter interaction cells skip the entity checks so the fill can always step onto
            // them if terrain and cost allow.
            if (!_teleporterData.ContainsKey(to))
            {
                // Ignores reaching certain map entities, including:
                // Fairies and Artifacts - include a reduction on exiting these nodes intended to create a desire to step on the node

                // Stops on certain map entities:
                // Settlements, Towns, Forts, Gates, and others

                IMapEntity entity = _adventureFacade.MapEntities.GetAt(teamId, to);
                if (entity != null)
                {
                    if (entity.Category is MapEntityCategory.Fairy or MapEntityCategory.Artifact)
                    {
                        // Stepping onto a fairy or artifact costs an extra half point. With reach
                        // 3 and terrain cost 1, the remaining reach is 1.5.
                        postReach -= 0.5f;
                    }
                    else
                    {
                        if (entity.TryGetComponent<ILocationComponent>(out ILocationComponent location) && location.IsBlockedFor(teamId))
                            return false;
                    }
                }
            }

            // Diagonal steps multiply the terrain cost by StepCost.DiagonalMultiplier. Ending at
            // exactly zero reach still counts as valid, so a reach of 1 can enter a cell costing
            // 1.
            postReach -= _adventureFacade.Level.GetStaticTravelCost(teamId, to) * (isDiagonal ? StepCost.DiagonalMultiplier : 1f);
            return postReach >= 0;
        }

        /// <summary>
        /// Adds a box of cells from the entity's position minus padding up to its largest local
        /// blocking offset plus padding. With padding 2 and a largest offset of (3,2), x runs from
        /// -2 to 5 and y from -2 to 4, giving 56 cells. Without a location component, the box is 5
        /// by 5.
        /// </summary>
        private void AddInfluenceAroundMapEntity(IMapEntity mapEntity, int padding, ICollection<Vector2Int> result)
        {
            int localMaxX = 0;
            int localMaxY = 0;

            if (mapEntity.TryGetComponent<ILocationComponent>(out ILocationComponent location))
            {
                // The largest local offsets in x and y fix the box's far corner relative to the
                // entity position.
                localMaxX = location.LocalBlockingPoints.Max(bp => bp.x);
                localMaxY = location.LocalBlockingPoints.Max(bp => bp.y);
            }

            // Adjust the max x and y to account for padding
            localMaxX += padding;
            localMaxY += padding;

            Vector2Int position = mapEntity.Position;

            // Add block locations to the result set
            for (int localY = -padding; localY <= localMaxY; localY++)
            {
                for (int localX = -padding; localX <= localMaxX; localX++)
                {
                    // CalculateInfluence passes a HashSet here, so overlapping boxes from nearby
                    // entities add no duplicates.
                    result.Add(new(position.x + localX, position.y + localY));
                }
            }

            // Expand under gates too
            _adventureFacade.MapEntities.GetChildEntities(mapEntity.Id)
                .Where(child => child.Category == MapEntityCategory.TownWallGate)
                .ForEach(child => AddInfluenceAroundMapEntity(child, 1, result));
        }

        /// <summary>
        /// Builds a turn that holds only the given team, copying its id and alive state.
        /// </summary>
        private AdventureTurn CreateTurnForTeam(ITeamState team)
        {
            return new AdventureTurn()
            {
                Teams =
                {
                    new AdventureTurnTeamData()
                    {
                        TeamId = team.Id,
                        IsAlive = team.IsAlive
                    }
                }
            };
        }
    }
}
