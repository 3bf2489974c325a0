/*
 * Scores and carries out moving one commander toward a target region for a reason that each
 * subclass supplies. Reinitialize binds the commander and region, and subclasses set
 * HighValuePosition. InitConsiderations then registers a chain of scoring checks, ending with an
 * async travel check that caches a transit position and entity in fields. Execute writes the
 * region, reason, position and transit data into the commander's selected-region blackboard
 * record, then runs a reusable CommanderReasoningAction. If closed gates block the path to another
 * region, Execute instead posts want-door-opened requests for those gates and for gates on the way
 * to their openers, then completes at once. Reset clears region, position and transit state for
 * pooling but keeps Commander and the action.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Fennelia.GameConfig;
using Fennelia.UtilityAI;
using Fennelia.UtilityAI.Blackboard;
using Fennelia.Utilities;
using SongsOfConquest.Common.Ai.Adventure.Options;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Regions;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Ai.Adventure
{
    /// <summary>
    /// Reinitialize must run before the considerations or Execute, since nearly every member
    /// dereferences Commander and Region.
    /// </summary>
    public abstract class CommanderRegionReasoningOption : PoolableAdventureOption, IReinitializable<ICommanderState, IRegion<AdventureRegionData>>
    {
        /// <summary>
        /// The rank of the region needs; the default rank of a calculation.
        /// </summary>
        protected const int IMPORTANCE_NED = UtilityCalculation.DefaultRank;

        [Inject] private IGameConfig _gameConfig;
        /// <summary>
        /// Execute and the gate and destination helpers read this injected input directly, while
        /// the consideration lambdas use the input they are handed.
        /// </summary>
        [Inject] private AdventureDecisionInput _decisionInput;

        protected ICommanderState Commander { get; private set; }
        protected IRegion<AdventureRegionData> Region { get; private set; }
        /// <summary>
        /// Vector2Int.zero acts as the unset value: Reset writes it, Execute logs an error on it,
        /// and GetDestinationRegion returns it together with a null region.
        /// </summary>
        protected Vector2Int HighValuePosition { get; set; }
        /// <summary>
        /// The two transit fields are written only by the async travel check when it finds a route,
        /// and Reset clears them back to null.
        /// </summary>
        private Vector2Int? _transitPosition;
        private IMapEntity _transitEntity;
        /// <summary>
        /// Created once per pooled instance and kept through Reset; Reinitialize rebinds it to each
        /// new commander.
        /// </summary>
        private CommanderReasoningAction _action;

        /// <summary>
        /// The validity check branches on Reason, and only Offense lets GetDestinationRegion
        /// redirect to a region inside town walls.
        /// </summary>
        protected abstract SelectReason Reason { get; }
        /// <summary>
        /// These flags switch on the two win-objective considerations; left false, those
        /// considerations return Indifferent.
        /// </summary>
        protected virtual bool WillAttackWinObjective => false;
        protected virtual bool WillDefendWinObjective => false;

        public sealed override Async Execute()
        {
            // A zero position is only logged, and execution carries on with it.
            if (HighValuePosition == Vector2Int.zero)
            {
                UnityEngine.Debug.LogError("HighValuePosition is zero which is unhandled. There should always be a position selected together with a region");
            }

            // BeforeExecute runs even when the gate branch below returns early, but AfterExecute
            // runs only after the action finishes.
            BeforeExecute();

            var gameState = _decisionInput.Terrain.GetRegion(Commander);
            // The gate branch applies only when the commander is outside the target region. It
            // writes no region selection and never starts the action, so the returned Async is
            // already complete.
            if (HasClosedGatesInPath() && gameState.Id != Region.Id)
            {
                AddAllGatesAsWantToBeOpened();
                return Async.MakePrecompleted();
            }

            Async retAsync = new();

            // An existing record for this commander is reconfigured in place rather than added
            // again, so the commander keeps a single selected-region object on the blackboard.
            if (Blackboard.TryGetSelectedRegionData(Commander, out var selected))
            {
                selected.Reconfigure(Reason, Region, HighValuePosition, _transitPosition, _transitEntity);
            }
            else
            {
                Blackboard.AddObject(new SelectedRegionBlackboardObject(Commander, Reason, Region, HighValuePosition,
                    _transitPosition, _transitEntity));
            }

            // retAsync completes only after the action has finished and AfterExecute has run, so
            // anyone awaiting Execute sees both done.
            _action.Execute().Wait(() =>
            {
                AfterExecute();
                retAsync.Complete();
            });

            return retAsync;
        }

        public virtual void BeforeExecute()
        {
        }

        public virtual void AfterExecute()
        {
        }

        public void Reinitialize(ICommanderState commander, IRegion<AdventureRegionData> region)
        {
            Commander = commander;
            Region = region;

            // The action is created lazily on first use; later calls only rebind it to the new
            // commander.
            _action ??= AiFactory.Action.Create<CommanderReasoningAction>() as CommanderReasoningAction;
            _action.Reinitialize(Commander);
        }

        /// <summary>
        /// Commander and _action are left set; Name copes with the null Region through Region?.Id.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            Region = null;
            HighValuePosition = Vector2Int.zero;
            _transitPosition = null;
            _transitEntity = null;
        }

        /// <summary>
        /// Sealed so the order of checks stays fixed. Subclass checks from AdditionalConsiderations
        /// are registered after the validity check and before the win-objective checks.
        /// </summary>
        protected sealed override void InitConsiderations()
        {
            Consider("Sanity check if region is disposed", input =>
            {
                // A disposed region returns ThrowAway, which the warning text describes as making
                // the option ineligible.
                if (Region.IsDisposed)
                {
                    UnityEngine.Debug.LogWarning(
                        $"Trying to reason around a disposed Region {PrettyDebug(Region)}. Option will not be eligible for selection. Need to be investigated.");
                    return UtilityCalculation.ThrowAway;
                }

                return UtilityCalculation.Indifferent;
            });

            Consider("Stand Guard", input =>
            {
                // A commander flagged as guarding drops every region option of this kind.
                if (input.StandGuard.Get(Commander.Id).IsGuard)
                {
                    return UtilityCalculation.ThrowAway;
                }

                return UtilityCalculation.Indifferent;
            });

            // Compares this option with the commander's current selection and filters only when
            // the target differs from the selected region and the commander is guaranteed to keep
            // that selection; every other case returns Indifferent.
            Consider("Is valid to consider", input =>
            {
                var commanderData = input.CommanderRegion.Get(Commander);
                var selectedRegion = commanderData.SelectedRegion;
                var selectedReason = commanderData.SelectedReason;
                // With no selection, or a dirty one, the commander counts as exploring its current
                // region.
                if (commanderData.SelectedRegion == null || commanderData.SelectedRegionIsDirty)
                {
                    selectedRegion = commanderData.CurrentRegion;
                    selectedReason = SelectReason.Explore;
                }

                if (Region.Id != selectedRegion.Id && input.GuaranteedToKeepCurrentlySelectedRegion(Commander))
                {
                    // A Defend option may displace a non-Defend selection when the target is
                    // defendable. The exception is an Offense selection aimed at the region the
                    // commander stands in, for example selected Offense in region 5 while standing
                    // in region 5, which falls through to the checks below.
                    if (Reason == SelectReason.Defend && selectedReason != SelectReason.Defend)
                    {
                        var defendableRegions = input.Terrain.GetDefendableRegions(Commander);
                        if (defendableRegions.Contains(Region))
                        {
                            if (selectedReason != SelectReason.Offense ||
                                selectedRegion.Id != commanderData.CurrentRegion.Id)
                            {
                                return UtilityCalculation.Indifferent;
                            }
                        }
                    }

                    // From here the target is a region other than the one the commander stands in.
                    if (Region.Id != commanderData.CurrentRegion.Id)
                    {
                        // Explore over Explore is allowed when the target neighbours the current
                        // region and is a pocket, guards a pocket or guards only value. It is also
                        // allowed when the target is a pocket reached through a door region next
                        // to the current region.
                        if (selectedReason == SelectReason.Explore && Reason == SelectReason.Explore)
                        {
                            var shouldExplore = false;
                            if (Region.Neighbours.Contains(commanderData.CurrentRegion))
                            {
                                if (input.Terrain.IsPocket(Region) || input.Terrain.IsGuardingPocket(Region) || input.Terrain.IsGuardingOnlyValue(Region))
                                {
                                    shouldExplore = true;
                                }
                            }
                            else if (input.Terrain.IsPocket(Region) && Region.DoorNeighbours.Any(x => x.Neighbours.Contains(commanderData.CurrentRegion)))
                            {
                                shouldExplore = true;
                            }

                            // Both cases also need the target centre within 8 tiles, e.g. centre
                            // (10,10) and commander at (14,13) is distance 5, plus exploration
                            // relevance.
                            if (shouldExplore && Vector2Int.Distance(Region.Center, Commander.Position) < 8 && input.IsRegionRelevantForExploration(Commander, Region))
                            {
                                return UtilityCalculation.Indifferent;
                            }

                            // A second route allows a relevant target behind an adjacent door
                            // region when it holds a valid town or settlement to gather and the
                            // current region holds none.
                            if (Region.DoorNeighbours.Any(x => x.Neighbours.Contains(commanderData.CurrentRegion)) && input.IsRegionRelevantForExploration(Commander, Region))
                            {
                                var foundRegionWithTown = false;
                                foreach (var (_, data) in Region.Data.Entities)
                                {
                                    var entity = data.Entity;
                                    if (entity.Category.IsTownOrSettlement() && input.IsValidGatherableForExploration(Commander, entity))
                                    {
                                        foundRegionWithTown = true;
                                        break;
                                    }
                                }

                                if (foundRegionWithTown)
                                {
                                    var alreadyFoundTownInCurrentRegion = false;
                                    foreach (var (_, data) in commanderData.CurrentRegion.Data.Entities)
                                    {
                                        var entity = data.Entity;
                                        if (entity.Category.IsTownOrSettlement() && input.IsValidGatherableForExploration(Commander, entity))
                                        {
                                            alreadyFoundTownInCurrentRegion = true;
                                            break;
                                        }
                                    }

                                    if (!alreadyFoundTownInCurrentRegion)
                                    {
                                        return UtilityCalculation.Indifferent;
                                    }
                                }
                            }
                        }
                        else if (selectedReason == SelectReason.Explore && Reason == SelectReason.Offense)
                        {
                            // Explore to Offense is allowed only when the target touches the
                            // current region directly or through a single door region.
                            foreach (var neighbour in Region.Neighbours)
                            {
                                if(neighbour.Id == commanderData.CurrentRegion.Id)
                                {
                                    return UtilityCalculation.Indifferent;
                                }

                                if (neighbour.IsDoorRegion)
                                {
                                    foreach (var neighboursNeighbour in neighbour.Neighbours)
                                    {
                                        if(neighboursNeighbour.Id == commanderData.CurrentRegion.Id)
                                        {
                                            return UtilityCalculation.Indifferent;
                                        }
                                    }
                                }
                            }
                        }
                        else if (selectedReason == SelectReason.Offense && Reason == SelectReason.Defend)
                        {
                            return UtilityCalculation.Indifferent;
                        }

                        // Any other pair of selected reason and option reason is dropped.
                        return UtilityCalculation.ThrowAway;
                    }
                    else
                    {
                        // The target is the current region: the option stays only while that
                        // region is still worth exploring or, unless retreating, has an easy
                        // target reachable quickly.
                        if (input.IsRegionRelevantForExploration(Commander, commanderData.CurrentRegion))
                        {
                            return UtilityCalculation.Indifferent;
                        }

                        if (selectedReason != SelectReason.Retreat && input.HasQuicklyReachableEasyTarget(Commander, commanderData.CurrentRegion))
                        {
                            return UtilityCalculation.Indifferent;
                        }

                        return UtilityCalculation.ThrowAway;
                    }
                }

                return UtilityCalculation.Indifferent;
            });

            AdditionalConsiderations();

            // Base rank 40 with score Always. A beacon sets multiplier 1.25 and raises the rank to
            // 100 when this team needs at most one more beacon, or to 80 when a non-partner team
            // does. A flag sets rank 100. With no objective found, the score drops to Often minus
            // 0.1.
            Consider("Contains attackable win objective", input =>
            {
                if (!WillAttackWinObjective)
                {
                    return UtilityCalculation.Indifferent;
                }

                var calculation = TakeCalculation(40);
                calculation.Score = AiUtilityScore.Always;
                if (RegionContainsAttackableWinObjective(input, out var entity))
                {
                    if (entity.TryGetAdventureMapEntity(out var adventureMapEntity))
                    {
                        if (adventureMapEntity == AdventureMapEntities.Beacon)
                        {
                            calculation.Multiplier = 1.25f;
                            if (WillWin(input))
                            {
                                calculation.Rank = 100;
                            }
                            else if (AnOpponentWillWinSoon(input))
                            {
                                calculation.Rank = 80;
                            }
                        }
                        else if (adventureMapEntity == AdventureMapEntities.Flag)
                        {
                            calculation.Rank = 100;
                        }
                    }
                }
                else
                {
                    calculation.Score = AiUtilityScore.Often - 0.1f; // Slightly worse than a non attackable win objective
                }

                return calculation;
            });

            // Same scoring as the attackable check, but the objective comes from
            // TryGetDefendableWinObjective.
            Consider("Contains defendable win objective", input =>
            {
                if (!WillDefendWinObjective)
                {
                    return UtilityCalculation.Indifferent;
                }

                var calculation = TakeCalculation(40);
                calculation.Score = AiUtilityScore.Always;
                if (RegionContainsDefendableWinObjective(input, out var entity))
                {
                    if (entity.TryGetAdventureMapEntity(out var adventureMapEntity))
                    {
                        if (adventureMapEntity == AdventureMapEntities.Beacon)
                        {
                            calculation.Multiplier = 1.25f;
                            if (WillWin(input))
                            {
                                calculation.Rank = 100;
                            }
                            else if (AnOpponentWillWinSoon(input))
                            {
                                calculation.Rank = 80;
                            }
                        }
                        else if (adventureMapEntity == AdventureMapEntities.Flag)
                        {
                            calculation.Rank = 100;
                        }
                    }
                }
                else
                {
                    calculation.Score = AiUtilityScore.Often - 0.1f; // Slightly worse than a non attackable win objective
                }

                return calculation;
            });

            Consider("Check nearby danger", input =>
            {
                // Rank -10. The multiplier falls to 0.1 when the region's largest roaming threat
                // is not a safe player opponent.
                var calculation = TakeCalculation(-10);
                calculation.Score = AiUtilityScore.Always;
                var threat = input.RegionRoamingThreat.Get(Commander, Region).LargestThreat;
                if (!threat.IsSafePlayerOpponent())
                {
                    calculation.Multiplier = 0.1f;
                }

                return calculation;
            });

            Consider("General distance score", input =>
            {
                var gameState = input.Terrain.GetRegion(Commander);
                // A null destination means an Offense target behind town walls with no reachable
                // inner gate region, so the option is dropped.
                var destinationRegion = GetDestinationRegion(out var highValuePosition);
                if (destinationRegion == null)
                {
                    return UtilityCalculation.ThrowAway;
                }

                float distanceModifier = 1;
                // Distance is ignored when the commander already stands in the destination or is
                // listed among its commanders, leaving the modifier at 1 and the score at Always.
                var shouldIgnoreDistanceCalc = gameState.Id == destinationRegion.Id;
                if (!shouldIgnoreDistanceCalc)
                {
                    foreach (var (commanderId, _) in destinationRegion.Data.Commanders)
                    {
                        if (commanderId == Commander.Id)
                        {
                            shouldIgnoreDistanceCalc = true;
                            break;
                        }
                    }
                }

                if (!shouldIgnoreDistanceCalc)
                {
                    var path = input.NearestSafeRegionPath.Get(Commander, gameState, destinationRegion, highValuePosition).Path;
                    // Fewer than two path nodes drops the option.
                    if (path.Count() < 2)
                    {
                        return UtilityCalculation.ThrowAway;
                    }

                    // Each path element adds up to 0.5 to the modifier, based on its own travel cost capped at 80.
                    // The further away the region is, the lower the score (AiUtilityScore.Always / distanceModifier), capped at AiUtilityScore.Rarely.
                    float lastTravelCost = 0;
                    // TravelCost is treated as cumulative, and nodes with zero cost are skipped
                    // without moving lastTravelCost. Example: costs 0, 40, 200 give +0.25 for 40
                    // and +0.5 for 160 capped at 80, so the modifier is 1.75 and the score is
                    // Always/1.75, floored at Rarely.
                    foreach (var pathElement in path)
                    {
                        if (pathElement.TravelCost != 0)
                        {
                            var travelCostForSpecificElement = Math.Min(pathElement.TravelCost - lastTravelCost, 80);
                            distanceModifier += 0.5f * (travelCostForSpecificElement / 80f);
                            lastTravelCost = pathElement.TravelCost;
                        }
                    }
                }

                var calculation = TakeCalculation(30);
                calculation.Score = Mathf.Max(AiUtilityScore.Always / distanceModifier, AiUtilityScore.Rarely);
                return calculation;
            });

            Consider("Bump previous selected region slightly as a tie-breaker", input =>
            {
                // The option matching both the previous reason and region scores Always, others
                // VeryOften, so a low-rank nudge favours staying.
                var calculation = TakeCalculation(-10);
                var commanderData = input.CommanderRegion.Get(Commander);
                if (commanderData.SelectedReason == Reason && commanderData.SelectedRegion.Id == Region.Id)
                {
                    calculation.Score = AiUtilityScore.Always;
                }
                else
                {
                    calculation.Score = AiUtilityScore.VeryOften;
                }

                return calculation;
            });

            Consider("Check closed gate status", _ =>
            {
                // Dropped when every closed gate on the route, including gates on the way to their
                // openers, already has a want-open request from this team. Execute would only
                // repeat that work.
                if (HasClosedGatesInPath() && AllGatesInPathAreHandled())
                {
                    return UtilityCalculation.ThrowAway;
                }

                return UtilityCalculation.Indifferent;
            });

            // Registered last; it also caches the transit data that Execute later publishes.
            ConsiderAsync("Check safe travelling", SafeTravellingWithRegardsToHostiles);
        }

        /// <summary>
        /// Defaults to ThrowAway, so a null destination or empty path drops the option. Being in
        /// the destination, or TryGetTransitObjects returning false, gives Indifferent. A found
        /// route caches transit data; an unfound one requests the door it stopped at and stays
        /// ThrowAway.
        /// </summary>
        private IEnumerator SafeTravellingWithRegardsToHostiles(AdventureDecisionInput input,
            Action<UtilityCalculation> callback)
        {
            var calculation = UtilityCalculation.ThrowAway;

            var gameState = input.Terrain.GetRegion(Commander);
            var destinationRegion = GetDestinationRegion(out var highValuePosition);
            if (destinationRegion != null)
            {
                if (gameState.Id == destinationRegion.Id)
                {
                    calculation = UtilityCalculation.Indifferent;
                }
                else
                {
                    var path = input.NearestSafeRegionPath.Get(Commander, gameState, destinationRegion, highValuePosition).Path;
                    if (path.Any())
                    {
                        if (TryGetTransitObjects(input, path,
                                out var transitPosition,
                                out var transitEntity,
                                out var foundSafeRoute,
                                out var stoppedAtDoor))
                        {
                            if (foundSafeRoute)
                            {
                                _transitPosition = transitPosition;
                                _transitEntity = transitEntity;
                                calculation = UtilityCalculation.Indifferent;
                            }
                            else
                            {
                                Blackboard.TryAddWantDoorOpened(Commander, stoppedAtDoor);
                            }
                        }
                        else
                        {
                            calculation = UtilityCalculation.Indifferent;
                        }
                    }
                }
            }

            // Finishes in a single step: the callback runs before the coroutine yields anything.
            callback(calculation);
            yield break;
        }

        private bool TryGetTransitObjects(AdventureDecisionInput input, IEnumerable<RegionPathNode<AdventureRegionData>> path, out Vector2Int transitPosition, out IMapEntity transitEntity, out bool foundSafeRoute, out Door stoppedAtDoor)
        {
            // A fresh empty set is passed on each call, and one out value is discarded.
            return input.Terrain.TryGetTransitObjects(Commander, path, new HashSet<int>(),
                out transitPosition,
                out transitEntity,
                out _,
                out foundSafeRoute,
                out stoppedAtDoor);
        }

        private bool RegionContainsAttackableWinObjective(AdventureDecisionInput input, out IMapEntity entity)
        {
            return input.TryGetAttackableWinObjective(Commander, Region, out entity);
        }

        private bool RegionContainsDefendableWinObjective(AdventureDecisionInput input, out IMapEntity entity)
        {
            return input.TryGetDefendableWinObjective(Commander, Region, out entity);
        }

        /// <summary>
        /// True when this team needs at most one more beacon; a count of zero or below also counts
        /// as winning.
        /// </summary>
        private bool WillWin(AdventureDecisionInput input)
        {
            var team = input.AdventureFacade.Teams.Get(Commander.TeamId);
            var beaconsLeftToWin = NumBeaconsLeftToWin(input, team);
            return beaconsLeftToWin <= 1;
        }

        private bool AnOpponentWillWinSoon(AdventureDecisionInput input)
        {
            foreach (var team in input.AdventureFacade.Teams.All)
            {
                if (!input.AdventureFacade.Teams.IsInPartnership(team.Id, Commander.TeamId))
                {
                    var beaconsLeftToWin = NumBeaconsLeftToWin(input, team);
                    if (beaconsLeftToWin <= 1)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Example: 7 beacons with a claim percentage of 0.5 gives ceil(3.5)=4 needed; a team
        /// owning 3 has 1 left.
        /// </summary>
        private int NumBeaconsLeftToWin(AdventureDecisionInput input, ITeamState team)
        {
            var allClaimableObjectives = input.AdventureFacade.MapEntities.GetAllOfType(AdventureMapEntities.Beacon);
            var numClaimableObjectives = allClaimableObjectives.Count();
            var objectivesToWin = Mathf.CeilToInt(numClaimableObjectives * _gameConfig.GetBeaconsClaimPercentage());
            var claimedObjectives =
                allClaimableObjectives.Count(x => input.AdventureFacade.MapEntities.GetOwningTeamId(x.Id) == team.Id);
            return objectivesToWin - claimedObjectives;
        }

        /// <summary>
        /// Breadth-first walk over gates on the path to Region. Each closed gate gets a want-open
        /// request, and for every magic-gate entity that opens it, the gates between the current
        /// region and that entity's region are queued too.
        /// </summary>
        private void AddAllGatesAsWantToBeOpened()
        {
            var currentRegion = _decisionInput.Terrain.GetRegion(Commander);

            var queue = new Queue<Door>();
            // The hash set keeps each gate from being queued twice, which stops gates that lead
            // back to each other from looping forever.
            var closedGateSet = new HashSet<uint>();
            EnqueueAllGatesBetween(currentRegion, Region, queue, closedGateSet);
            while (queue.TryDequeue(out var door))
            {
                var entity = _decisionInput.Terrain.GetDoorEntity(door.Hash);
                if (entity.IsClosedGate())
                {
                    Blackboard.TryAddWantDoorOpened(Commander, door);
                    foreach (var entityOpenedBy in _decisionInput.AdventureFacade.MapEntities.GetAllEntitiesWithComponent<IMagicGateCommonComponent>())
                    {
                        if (_decisionInput.OpensGate(entity, entityOpenedBy))
                        {
                            EnqueueAllGatesBetween(currentRegion, _decisionInput.Terrain.GetRegion(entityOpenedBy), queue, closedGateSet);
                        }
                    }
                }
            }
        }

        private void EnqueueAllGatesBetween(IRegion<AdventureRegionData> from, IRegion<AdventureRegionData> to,
            Queue<Door> queue, HashSet<uint> closedGateSet)
        {
            // Same region means no path and no gates to queue.
            if (from.Id == to.Id)
            {
                return;
            }

            foreach (var node in _decisionInput.NearestSafeRegionPath
                         .Get(Commander, from, to, HighValuePosition).Path)
            {
                var connection = node.Connection;
                // Only door connections of gate type are queued, each hash at most once.
                if (connection.EntranceType == EntranceType.FromDoor && connection.Door.DoorType == DoorType.Gate &&
                    closedGateSet.Add(connection.Door.Hash))
                {
                    queue.Enqueue(connection.Door);
                }
            }
        }

        private bool HasClosedGatesInPath()
        {
            var currentRegion = _decisionInput.Terrain.GetRegion(Commander);
            return _decisionInput.Terrain.HasClosedGatesInPath(Commander, currentRegion, Region, HighValuePosition);
        }

        /// <summary>
        /// Walks the same gates as AddAllGatesAsWantToBeOpened and returns false at the first
        /// closed gate lacking a request. It follows the openers of every dequeued gate, whether
        /// closed or not.
        /// </summary>
        private bool AllGatesInPathAreHandled()
        {
            var queue = new Queue<Door>();
            var closedGateSet = new HashSet<uint>();
            var currentRegion = _decisionInput.Terrain.GetRegion(Commander);
            EnqueueAllGatesBetween(currentRegion, Region, queue, closedGateSet);
            while (queue.TryDequeue(out var door))
            {
                var entity = _decisionInput.Terrain.GetDoorEntity(door.Hash);
                if (entity.IsClosedGate() && !IsAddedAsWantToBeOpened(door))
                {
                    return false;
                }

                foreach (var entityOpenedBy in _decisionInput.AdventureFacade.MapEntities.GetAllEntitiesWithComponent<IMagicGateCommonComponent>())
                {
                    if (_decisionInput.OpensGate(entity, entityOpenedBy))
                    {
                        EnqueueAllGatesBetween(currentRegion, _decisionInput.Terrain.GetRegion(entityOpenedBy), queue, closedGateSet);
                    }
                }
            }

            return true;
        }

        private bool IsAddedAsWantToBeOpened(Door doorToOpen)
        {
            var blackboardWantDoorOpenObjects = Blackboard.GetObjects<WantDoorOpenedBlackboardObject>();
            foreach (var blackboardObject in blackboardWantDoorOpenObjects)
            {
                // A request from any commander on the same team counts, matched by both door type
                // and hash.
                if (blackboardObject.TeamId == Commander.TeamId && doorToOpen.DoorType == blackboardObject.DoorType &&
                    doorToOpen.Hash == blackboardObject.DoorHash)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Walls level above 1 counts as walled; level 1 or none does not.
        /// </summary>
        protected bool IsRegionInsideTownWalls(IRegion<AdventureRegionData> region)
        {
            foreach (var (_, data) in region.Data.Entities)
            {
                var entity = data.Entity;
                if (entity.Category == MapEntityCategory.Town && entity.TryGetComponent<IWallsComponent>(out var wallsComponent) && wallsComponent.Level > 1)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Offense targets on a walled town are redirected to an inner region next to one of its
        /// enabled wall gates. Every other case returns Region and HighValuePosition unchanged.
        /// </summary>
        private IRegion<AdventureRegionData> GetDestinationRegion(out Vector2Int highValuePosition)
        {
            var currentRegion = _decisionInput.Terrain.GetRegion(Commander);

            if (Reason != SelectReason.Offense)
            {
                highValuePosition = HighValuePosition;
                return Region;
            }

            // A commander of this team at the position keeps the plain target.
            if (_decisionInput.AdventureFacade.Commanders.GetAtPoint(Commander.TeamId, HighValuePosition) != null)
            {
                highValuePosition = HighValuePosition;
                return Region;
            }

            var entityAtHighValuePosition = _decisionInput.AdventureFacade.MapEntities.GetAt(Commander.TeamId, HighValuePosition);
            if (entityAtHighValuePosition.Category != MapEntityCategory.Town ||
                !entityAtHighValuePosition.TryGetComponent<IWallsComponent>(out var wallsComponent) ||
                wallsComponent.Level <= 1)
            {
                highValuePosition = HighValuePosition;
                return Region;
            }

            // Across all gates, the candidate with the lowest final path cost wins; float.MaxValue
            // means none found yet.
            IRegion<AdventureRegionData> destination = null;
            Vector2Int? maybeDestinationHighValuePosition = null;
            var distToDestination = float.MaxValue;
            foreach (var outerGate in _decisionInput.AdventureFacade.MapEntities.GetChildEntities(
                         entityAtHighValuePosition.Id))
            {
                if (outerGate.Category == MapEntityCategory.TownWallGate && outerGate.IsEnabled)
                {
                    var outerGateRegion = _decisionInput.Terrain.GetRegion(outerGate);
                    IRegion<AdventureRegionData> innerRegion = null;
                    Vector2Int? maybeInnerPosition = null;
                    foreach (var doorNeighbour in outerGateRegion.DoorNeighbours)
                    {
                        // The inner region is a door neighbour of the gate's region other than
                        // Region that holds a tile orthogonally next to the gate.
                        if (doorNeighbour.Id != Region.Id) // This might break if we have multiple multiple town walls etc
                        {
                            foreach (var point in outerGate.Position.GetNeighbourPoints())
                            {
                                // Diagonal neighbour points are skipped, since they differ from
                                // the gate in both x and y.
                                if (point.x != outerGate.Position.x && point.y != outerGate.Position.y)
                                {
                                    continue;
                                }

                                if (doorNeighbour.Tiles.Contains(point))
                                {
                                    innerRegion = doorNeighbour;
                                    maybeInnerPosition = point;
                                    break;
                                }
                            }

                            if (innerRegion != null)
                            {
                                if (innerRegion.Id != currentRegion.Id)
                                {
                                    // An inner region found elsewhere ends the door search so its
                                    // path cost can be compared below.
                                    break;
                                }
                                else
                                {
                                    // If the commander already stands in an inner region, that
                                    // region is returned at once without comparing costs.
                                    highValuePosition = maybeInnerPosition.Value;
                                    return innerRegion;
                                }
                            }
                        }
                    }

                    if (innerRegion != null)
                    {
                        var path = _decisionInput.NearestSafeRegionPath.Get(Commander, currentRegion, innerRegion,
                            maybeInnerPosition.Value).Path;
                        if (path.Any())
                        {
                            // The last node's cumulative TravelCost stands for the whole route's
                            // cost.
                            var dist = path.Last().TravelCost;
                            if (dist < distToDestination)
                            {
                                destination = innerRegion;
                                maybeDestinationHighValuePosition = maybeInnerPosition;
                                distToDestination = dist;
                            }
                        }
                    }
                }
            }

            if (destination != null)
            {
                highValuePosition = maybeDestinationHighValuePosition.Value;
                return destination;
            }

            // No enabled gate led to a reachable inner region, so the unset zero position and a
            // null region are returned.
            highValuePosition = Vector2Int.zero;
            return null;
        }

        /// <summary>
        /// Runs inside InitConsiderations, so subclass checks land between the validity and
        /// win-objective checks.
        /// </summary>
        protected virtual void AdditionalConsiderations()
        {
        }

        public override int TeamId => Commander.TeamId;

        protected Vector2Int? MaybePosition => HighValuePosition;

        public override string Name =>
            $"{Reason} in region {Region?.Id} ({MaybePosition?.ToString() ?? "No specific position"}) with {PrettyDebug(Commander)})";

        public override Vector2Int? Position => MaybePosition;
    }
}
