/*
 * Builds the list of candidate AI options that a utility AI scores for one commander on the
 * adventure map. GetOptions always adds an exhaust option. When the commander's current region is
 * known, it also gathers options from the target region, the current region and reachable
 * neighbours through AddCommon, and adds recruitment, tutoring, defending, hunkering down,
 * avoiding threat and leaving a building. Every option is taken from the injected pool and
 * reinitialized for this commander. The option list and the duplicate-check hash sets are instance
 * fields that each GetOptions call resets first, so two calls on one instance must not overlap.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fennelia.Pathfinding;
using Fennelia.Utilities;
using Fennelia.UtilityAI;
using Fennelia.UtilityAI.Blackboard;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Ai.Adventure.Action;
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
    /// Serves as an option provider through GetOptions and as a knowledge source through Configure,
    /// which hands in a blackboard.
    /// </summary>
    public class AiInteractWithAdventureProvider : IAiOptionProvider<ICommanderState>, IKnowledgeSource
    {
        public bool IsEnabled { get; }

        private IBlackboard Blackboard { get; set; }

        /// <summary>
        /// Zenject fills the fields marked Inject. Every Create and Add helper below takes a
        /// reusable option object from this pool and reinitializes it, so no option is constructed
        /// directly here.
        /// </summary>
        [Inject]
        private IAiPool _aiPool;

        [Inject]
        private IAiTerrain _aiTerrain;

        [Inject]
        private ICommonAdventureFacade _adventureFacade;

        /// <summary>
        /// Supplies the per-commander region choice (current, selected and transit regions, the
        /// high-value position and the selected reason), along with the threat, safety and
        /// candidate tests used throughout this class.
        /// </summary>
        [Inject]
        private AdventureDecisionInput _decisionInput;

        /// <summary>
        /// Computes a path of region nodes from one region toward a target region and position;
        /// GetOptions and CreateMarchingOption both read its Path.
        /// </summary>
        [Inject]
        private NearestSafeRegionPathDecisionInput _nearestSafeRegionPath;

        /// <summary>
        /// Fills _options in a fixed order: exhaust, then march and target-region options, then
        /// current-region, neighbour and recruitment options, then tutor, defend, hunker-down,
        /// avoid-threat and eject options. It returns them as an already completed Async.
        /// </summary>
        public Async<IEnumerable<IAiOption<IDecisionInput>>> GetOptions(ICommanderState commander)
        {
            // Both resets must run before any Add helper. Without them, options and registered ids
            // from the previous commander would leak into this call and block valid options.
            _options.Clear();
            ClearRedundancyCheck();

            // Added before the region check, so even the error path returns at least this one
            // option.
            var exhaustOption = _aiPool.Option.Take<ExhaustCommanderOption>();
            exhaustOption.Reinitialize(commander);
            _options.Add(exhaustOption);

            var commanderRegionData = _decisionInput.CommanderRegion.Get(commander);
            if (commanderRegionData.CurrentRegion != null)
            {
                // The commander works toward another region only when the selected region is still
                // valid and differs from the region it stands in.
                if (_decisionInput.IsCurrentlySelectedRegionValid(commander) &&
                    commanderRegionData.SelectedRegion.Id != commanderRegionData.CurrentRegion.Id)
                {
                    IRegion<AdventureRegionData> effectiveRegion = null;
                    // A transit position, when present, overrides the selected region. The
                    // effective region becomes whichever region holds that position within the
                    // current region's room.
                    if (commanderRegionData.TransitPosition.HasValue)
                    {
                        effectiveRegion = _aiTerrain.GetRegion(commanderRegionData.TransitPosition.Value,
                            commanderRegionData.CurrentRegion.Room.Id);
                    }
                    else
                    {
                        effectiveRegion = commanderRegionData.SelectedRegion;
                    }

                    // Checked again because a transit position can lie inside the current region.
                    // In that case no march, door-attack or target-region options are produced.
                    if (effectiveRegion.Id != commanderRegionData.CurrentRegion.Id)
                    {
                        // Marches toward the transit position when one exists, otherwise toward
                        // the high-value position chosen for the selected region.
                        var targetPosition = commanderRegionData.TransitPosition.HasValue
                            ? commanderRegionData.TransitPosition.Value
                            : commanderRegionData.HighValuePosition;
                        CreateMarchingOption(commander, effectiveRegion, targetPosition, _options);

                        // Runs before AddCommon on the current region. The target region's options
                        // therefore come first in the list, and its region id is registered first.
                        AddCommon(commander, effectiveRegion);

                        // Recomputes the same nearest-safe path the march used, so that hostiles
                        // guarding doors along it can be offered as attack targets.
                        var nearestSafeRegionData =
                            _nearestSafeRegionPath.Get(commander, commanderRegionData.CurrentRegion,
                                effectiveRegion, targetPosition);
                        var nearestSafeRegionPath = nearestSafeRegionData.Path;

                        foreach (var node in nearestSafeRegionPath)
                        {
                            // Only door connections whose door type is Hostile are checked. Other
                            // entrance types and doors are passed through without an option.
                            if (node.Connection.EntranceType == EntranceType.FromDoor &&
                                node.Connection.Door.DoorType == DoorType.Hostile)
                            {
                                var hostileAtDoor =
                                    _aiTerrain.GetDoorHostile(node.Connection.Door.Hash);
                                // AddAttackCommanderOption skips a door hostile that a region scan
                                // already registered, and the reverse also holds.
                                if (IsAttackableCandidate(commander, hostileAtDoor))
                                {
                                    AddAttackCommanderOption(commander, hostileAtDoor);
                                }
                            }
                        }
                    }
                }

                // If the effective region above equals the current region, this call returns at
                // once through the region id set.
                AddCommon(commander, commanderRegionData.CurrentRegion);

                // For the Recruit reason, the entity at the high-value position gets a recruitment
                // option. AddNormalRecruitment later skips it if the commander also owns it.
                if (commanderRegionData.SelectedReason == SelectReason.Recruit)
                {
                    var spontaneousRecruitmentEntity = _adventureFacade.MapEntities.GetAt(
                        commander.TeamId, commanderRegionData.HighValuePosition);
                    AddRecruitmentOption(commander, spontaneousRecruitmentEntity);
                }

                // A neighbour contributes options only if a nearest-safe path reaches it.
                // Neighbours already handled as the target region are skipped inside AddCommon.
                foreach (IRegion<AdventureRegionData> neighbourRegion in commanderRegionData.CurrentRegion.Neighbours)
                {
                    if (CanReach(commander, neighbourRegion))
                    {
                        AddCommon(commander, neighbourRegion);
                    }
                }

                // Runs after the region scans, so owned recruitment entities already offered as
                // spontaneous recruitment locations are not added twice.
                AddNormalRecruitment(commander);

                // Tutor options are not de-duplicated. One is added for each other same-team
                // commander in the current region only, not in neighbours.
                foreach (var commanderKvp in commanderRegionData.CurrentRegion.Data.Commanders)
                {
                    if (commander.TeamId == commanderKvp.Value.TeamId &&
                        commander.Id != commanderKvp.Value.Id)
                    {
                        _options.Add(CreateTutorOption(commander, commanderKvp.Value));
                    }
                }

                // Returns without adding anything when the commander is stored in a building or no
                // reachable owned town or settlement needs defending.
                CreateDefendTownOrSettlementOption(commander, commanderRegionData.CurrentRegion);
                
                // For the HunkerDown reason, the commander is sent to store itself in the entity
                // at the high-value position, with threat ignored, even if a defend option was
                // just added.
                if (commanderRegionData.SelectedReason == SelectReason.HunkerDown)
                {
                    var spontaneousRecruitmentEntity = _adventureFacade.MapEntities.GetAt(
                        commander.TeamId, commanderRegionData.HighValuePosition);
                    var hunkerDownOption = _aiPool.Option.Take<CommanderMoveAndStoreOption>();
                    hunkerDownOption.Reinitialize(commander, spontaneousRecruitmentEntity, true);
                    hunkerDownOption.CareAboutThreat = false;
                    _options.Add(hunkerDownOption);
                }

                // Adds at most one avoid-threat option, and only when the commander is not stored
                // and the threat map shows danger.
                CreateAvoidThreatOptions(commander, commanderRegionData.CurrentRegion);

                // The counterpart of the defend and avoid steps: it acts only for a commander
                // already stored in a building.
                CreateEjectCommanderOption(commander, commanderRegionData.CurrentRegion);
            }
            else
            {
                // Without a current region, every region-based step is skipped, and the caller
                // receives only the exhaust option.
                UnityEngine.Debug.LogError($"Could not determine CurrentRegion for Commander {commander.Id} which will cause undefined behavior. This will need to be investigated");
            }
            

            // The returned enumerable is _options itself. A caller that keeps it across calls sees
            // its contents cleared and refilled by the next GetOptions.
            return Async<IEnumerable<IAiOption<IDecisionInput>>>.MakePrecompleted(_options);
        }

        /// <summary>
        /// Reused between calls rather than reallocated. GetOptions clears it and returns it
        /// directly.
        /// </summary>
        private readonly List<IAiOption<IDecisionInput>> _options = new();
        /// <summary>
        /// These sets hold ids already given an option during the current GetOptions call.
        /// HashSet.Add returning false is how each Add helper detects a repeat. The attack set
        /// holds entity ids for conquering, while the commander attack set holds commander ids.
        /// </summary>
        private HashSet<int> _entityRegisteredForGather = new();
        private HashSet<int> _entityRegisteredForAttack = new();
        private HashSet<int> _commanderRegisteredForAttack = new();
        private HashSet<int> _regionRegisteredForCommonOptions = new();
        private HashSet<int> _entityRegisteredForRecruitment = new();

        /// <summary>
        /// Clears all five duplicate-check sets. Only _options is cleared separately in GetOptions.
        /// </summary>
        private void ClearRedundancyCheck()
        {
            _entityRegisteredForGather.Clear();
            _commanderRegisteredForAttack.Clear();
            _entityRegisteredForAttack.Clear();
            _regionRegisteredForCommonOptions.Clear();
            _entityRegisteredForRecruitment.Clear();
        }

        /// <summary>
        /// Offers recruitment at every recruitment entity the decision input lists as owned for
        /// this commander, subject to the recruitment duplicate check.
        /// </summary>
        private void AddNormalRecruitment(ICommanderState commander)
        {
            foreach (var entity in _decisionInput.GetOwnedRecruitmentEntities(commander))
            {
                AddRecruitmentOption(commander, entity);
            }
        }

        /// <summary>
        /// Adds every option that depends on what one region contains: attacks on commanders, troop
        /// transfers with allies, and entity interactions. Each region is processed at most once
        /// per GetOptions call.
        /// </summary>
        private void AddCommon(ICommanderState commander, IRegion<AdventureRegionData> region)
        {
            // A region already processed in this call yields nothing, whether it was reached as
            // the target, the current region or a neighbour.
            if (!_regionRegisteredForCommonOptions.Add(region.Id))
            {
                return;
            }

            // The team state is needed only for the teleport test further down.
            var team = _adventureFacade.Teams.Get(commander.TeamId);
            // Every commander in the region whose team is not in partnership with this commander's
            // team becomes an attack target, limited to one option per target id.
            foreach (var commanderKvp in region.Data.Commanders)
            {
                if (IsAttackableCandidate(commander, commanderKvp.Value))
                {
                    AddAttackCommanderOption(commander, commanderKvp.Value);
                }
            }

            // Giving and taking are tested separately. A pair can therefore get a give option, a
            // take option, both (for example when both commanders are mules) or neither.
            foreach (var commanderKvp in region.Data.Commanders)
            {
                if (commander.TeamId == commanderKvp.Value.TeamId &&
                    commander.Id != commanderKvp.Value.Id)
                {
                    if (IsCandidateForGivingTroops(commander, commanderKvp.Value))
                    {
                        AddMoveAndGiveTroopsOption(commander, commanderKvp.Value);
                    }

                    if (IsCandidateForTakingTroops(commander, commanderKvp.Value))
                    {
                        AddMoveAndTakeTroopsOption(commander, commanderKvp.Value);
                    }
                }
            }

            // An entity is considered only if this team can interact with it and it is not broken.
            // The tests after that are independent, so one entity can yield several kinds of
            // options.
            foreach (var mapEntityKvp in region.Data.Entities)
            {
                if (_adventureFacade.MapEntities.CanTeamInteractWithMapEntity(commander.TeamId,
                    mapEntityKvp.Value.Entity) && !IsBroken(mapEntityKvp.Value.Entity))
                {
                    if (IsRepairableBuilding(commander, mapEntityKvp.Value.Entity))
                    {
                        AddRepairBuildingOption(commander, mapEntityKvp.Value.Entity);
                    }

                    if (IsSpontaneousRecruitmentLocation(commander, mapEntityKvp.Value.Entity))
                    {
                        AddRecruitmentOption(commander, mapEntityKvp.Value.Entity);
                    }

                    if (IsConquerableCandidate(commander, mapEntityKvp.Value.Entity))
                    {
                        AddConquerOption(commander, mapEntityKvp.Value.Entity);
                    }

                    // IsGatherable excludes gate keys and conquerable candidates, so those
                    // entities get only their gate-key or conquer options, not gather options as
                    // well.
                    if (IsGatherable(commander, mapEntityKvp.Value.Entity))
                    {
                        AddGatherOption(commander, mapEntityKvp.Value.Entity);
                    }

                    // Teleports, gate keys, artifact markets, repairs and dwelling actions have no
                    // id set of their own. They rely on AddCommon's per-region check alone.
                    if (IsTeleport(team, mapEntityKvp.Value.Entity))
                    {
                        AddTeleportOptions(commander, mapEntityKvp.Value.Entity);
                    }

                    if (IsGateKey(mapEntityKvp.Value.Entity))
                    {
                        AddGateKeyOption(commander, mapEntityKvp.Value.Entity);
                    }

                    if (IsArtifactMarket(mapEntityKvp.Value.Entity))
                    {
                        AddArtifactMarketOption(commander, mapEntityKvp.Value.Entity);
                    }

                    // Only non-neutral troop dwellings can be repaired or pillaged here. Neutral
                    // dwellings are considered only as spontaneous recruitment locations.
                    if (mapEntityKvp.Value.Entity.TryGetComponent<ITroopDwellingComponent>(out var troopDwellingComponent)
                        && !troopDwellingComponent.IsNeutral)
                    {

                        // An owned, pillaged dwelling (the owning faction matches the commander's
                        // faction) gets a repair option, and an unpillaged dwelling of another
                        // faction gets a pillage option. A pillaged foreign dwelling or an intact
                        // own one gets neither.
                        if (troopDwellingComponent.IsPillaged
                            && commander.TeamFactionIndex == _adventureFacade.MapEntities.GetOwningFactionId(mapEntityKvp.Value.Entity.Id))
                        {
                            _options.Add(CreateRepairTroopDwellingOption(commander, mapEntityKvp.Value.Entity));
                        }
                        else if(!troopDwellingComponent.IsPillaged
                                && commander.TeamFactionIndex != _adventureFacade.MapEntities.GetOwningFactionId(mapEntityKvp.Value.Entity.Id))
                        {
                            _options.Add(CreatePillageTroopDwellingOption(commander, mapEntityKvp.Value.Entity));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// These three wrappers forward to the decision input or the entity's own extension
        /// methods, so AddCommon and IsGatherable read as a list of named tests.
        /// </summary>
        private bool IsTeleport(ITeamState team, IMapEntity entity)
        {
            return _decisionInput.IsTeleport(team, entity);
        }

        private bool IsGateKey(IMapEntity entity)
        {
            return entity.IsGateKey();
        }

        private bool IsBroken(IMapEntity entity)
        {
            return entity.IsBroken();
        }

        /// <summary>
        /// A commander counts as attackable whenever the two teams are not in partnership. Strength
        /// and reachability are not checked here.
        /// </summary>
        private bool IsAttackableCandidate(ICommanderState commander, ICommanderState hostile)
        {
            return !_adventureFacade.Teams.IsInPartnership(commander.TeamId, hostile.TeamId);
        }
        
        /// <summary>
        /// Tells whether the entity is a troop dwelling that currently has troops this commander
        /// could recruit.
        /// </summary>
        private bool IsSpontaneousRecruitmentLocation(ICommanderState commander, IMapEntity entity)
        {
            // towns and settlements are all about reinforcements, no spontaneous recruitment contribution
            if (entity.Category.IsTownOrSettlement()) { return false; }
            if (!entity.TryGetComponent<ITroopDwellingComponent>(out var component)) { return false; }
            // A neutral dwelling qualifies if any entry has a size above zero. An owned dwelling
            // qualifies only through non-empty entries of the commander's own faction index.
            if (true == component.IsNeutral)
            {
                return (component.AllEntries.Any(e => e.Size > 0));
            }
            else
            {
                return component.AllEntries.Any(e => e.Size > 0 && e.FactionIndex == commander.TeamFactionIndex);
            }
        }

        /// <summary>
        /// A building qualifies only when it is in the Pillaged state and its owning team is in
        /// partnership with the commander's team.
        /// </summary>
        private bool IsRepairableBuilding(ICommanderState commander, IMapEntity entity)
        {
            return entity.GetBuildingState() == BuildingState.Pillaged &&
                   _adventureFacade.Teams.IsInPartnership(commander.TeamId,
                       _adventureFacade.MapEntities.GetOwningTeamId(entity.Id));
        }

        /// <summary>
        /// Here the first argument is the commander that would give. It may give only if neither
        /// commander is empty and it has precedence over the receiver under HasTroopPrecedence.
        /// </summary>
        private bool IsCandidateForGivingTroops(ICommanderState commanderToTakeFrom, ICommanderState commanderToGiveTo)
        {
            if (commanderToTakeFrom.GetIsEmpty() || commanderToGiveTo.GetIsEmpty())
            {
                return false;
            }

            return HasTroopPrecedence(commanderToTakeFrom, commanderToGiveTo);
        }

        /// <summary>
        /// Arguments are passed to HasTroopPrecedence in reverse order. The commander takes only
        /// when the giver has precedence over it, for example when the giver is a mule.
        /// </summary>
        private bool IsCandidateForTakingTroops(ICommanderState commanderThatTakesTroops, ICommanderState commanderThatGives)
        {
            if (commanderThatTakesTroops.GetIsEmpty() || commanderThatGives.GetIsEmpty())
            {
                return false;
            }

            return HasTroopPrecedence(commanderThatGives, commanderThatTakesTroops);
        }

        private bool IsArtifactMarket(IMapEntity entity)
        {
            return entity.HasComponent<IArtifactMarketComponent>();
        }

        /// <summary>
        /// The main commander never hands over troops, and a mule always does; for any other role
        /// the decision input's fighting comparison decides. For example, a mule next to the main
        /// commander gives, and the main commander takes.
        /// </summary>
        private bool HasTroopPrecedence(ICommanderState commander, ICommanderState commanderToCheckHasPrecedence)
        {
            if (commander.Ai.Role.SelectedRole == AiRole.MainCommander)
            {
                return false;
            }

            if (commander.Ai.Role.SelectedRole == AiRole.Mule)
            {
                return true;
            }

            return _decisionInput.IsBetterAtFighting(commander, commanderToCheckHasPrecedence);
        }

        /// <summary>
        /// The same test also blocks gather options in IsGatherable, so the two kinds of options
        /// stay exclusive for one entity.
        /// </summary>
        private bool IsConquerableCandidate(ICommanderState commander, IMapEntity entity)
        {
            return _decisionInput.IsConquerableCandidate(commander, entity);
        }

        /// <summary>
        /// Gate keys and conquerable entities are excluded first. The rest need the team to be able
        /// to gather them and must lie outside an enemy zone of control.
        /// </summary>
        private bool IsGatherable(ICommanderState commander, IMapEntity entity)
        {
            if (entity.IsGateKey())
            {
                return false;
            }

            if (IsConquerableCandidate(commander, entity))
            {
                return false;
            }

            var team = _adventureFacade.Teams.Get(commander.TeamId);
            return _decisionInput.IsGatherableCandidate(entity, team) &&
                   !_decisionInput.IsInEnemyZoneOfControl(commander, entity);
        }

        /// <summary>
        /// Builds, but does not add, a move-and-repair option for a pillaged building;
        /// AddRepairBuildingOption adds it.
        /// </summary>
        private IAiOption<IDecisionInput> CreateRepairBuildingOption(ICommanderState commander, IMapEntity entity)
        {
            var option = _aiPool.Option.Take<CommanderMoveAndRepairBuildingOption>();
            option.Reinitialize(commander, entity);
            return option;
        }

        /// <summary>
        /// Adds a march option toward the target region when a nearest-safe path exists. The march
        /// goes to the nearest connection position on that path, or, during a retreat only,
        /// straight to the high-value position.
        /// </summary>
        private void CreateMarchingOption(ICommanderState commander, IRegion<AdventureRegionData> targetRegion,
            Vector2Int targetPosition, List<IAiOption<IDecisionInput>> options)
        {
            var marchOption = _aiPool.Option.Take<CommanderMarchOption>();

            // The start region comes from the terrain lookup for the commander, not from the
            // region data GetOptions already read.
            var commanderRegion = _aiTerrain.GetRegion(commander);
            var path = _nearestSafeRegionPath.Get(commander, commanderRegion, targetRegion,
                    targetPosition)
                .Path;

            // With no path there is no march at all, even when retreating.
            if (!path.Any())
            {
                return;
            }

            // The decision input's terrain picks the nearest connection position along the path
            // that this commander can use as its destination.
            if (_decisionInput.Terrain.TryGetNearestConnectionPosition(path, commander, out var destinationPos))
            {
                marchOption.Reinitialize(commander, destinationPos, null);
                options.Add(marchOption);
            }
            else
            {
                // Only allow going there if retreating (it's adviseable to defeat troops, but don't get stuck with no option when retreating)
                var data = _decisionInput.CommanderRegion.Get(commander);
                if (data.SelectedReason == SelectReason.Retreat)
                {
                    marchOption.Reinitialize(commander, data.HighValuePosition, null);
                    options.Add(marchOption);
                }
            }
        }

        /// <summary>
        /// Sends a commander that is not stored to the most valuable owned town or settlement that
        /// is under threat and reachable with its remaining moves.
        /// </summary>
        private void CreateDefendTownOrSettlementOption(ICommanderState commander,
            IRegion<AdventureRegionData> currentRegion)
        {
            if (commander.IsStoredInBuilding())
            {
                return;
            }

            // This list holds only towns and settlements near the current region that an enemy
            // roaming threat could reach and that are not held by another commander.
            var nearbyTownsOrSettlements = GetTownsOrSettlementsToDefend(commander, currentRegion);
            if (nearbyTownsOrSettlements.Count == 0)
            {
                return;
            }

            // Prioritize the most important building that needs defending.
            IMapEntity targetBuilding = null;
            int defendValue = 0;
            foreach (var building in nearbyTownsOrSettlements)
            {
                // Element [^1] is the last node of the path, and its travelCost is the total cost
                // to reach the building. A building costing more than MovesLeft cannot be reached
                // this turn and is skipped.
                var path = _adventureFacade.Level.PointsInPath(commander.TeamId, commander.Position,
                    building, PathfinderCacheType.Full);
                if (!path.GetIsValid() || path[^1].travelCost > commander.MovesLeft)
                {
                    continue;
                }

                // A town starts at 5 and a settlement at 2, and each enabled child entity with a
                // building component adds 1. For example, a town with 3 buildings scores 8 and
                // beats a settlement with 4 buildings, which scores 6.
                var value = (building.Category == MapEntityCategory.Town) ? 5 : 2;
                var buildingChildEntities = _adventureFacade.MapEntities.GetChildEntities(building.Id);
                foreach (IMapEntity childEntity in buildingChildEntities)
                {
                    if (childEntity.IsEnabled && childEntity.HasComponent<IIsBuildingComponent>())
                    {
                        value++;
                    }
                }
                // The comparison is strict, so on equal scores the earlier building stays. Every
                // reachable building scores at least 2, so the first one reached is always taken
                // as a starting target.
                if (value > defendValue)
                {
                    targetBuilding = building;
                    defendValue = value;
                }
            }

            // Null here means none of the candidate buildings could be reached with the moves
            // left.
            if (targetBuilding == null)
            {
                return;
            }

            // The defend option goes to the building chosen above, with threat ignored.
            var reinforceOption = _aiPool.Option.Take<CommanderMoveAndStoreOption>();
            reinforceOption.Reinitialize(commander, targetBuilding, true);
            reinforceOption.CareAboutThreat = false;
            _options.Add(reinforceOption);
        }

        /// <summary>
        /// Tries five escape strategies in order and stops at the first that adds an option. The
        /// order is: store in a nearby town, teleport to a safe spot, walk to a safe spot, teleport
        /// farther from enemies, and walk to the point farthest from enemies.
        /// </summary>
        private void CreateAvoidThreatOptions(ICommanderState commander, IRegion<AdventureRegionData> currentRegion)
        {
            if (commander.IsStoredInBuilding())
            {
                return;
            }

            // The commander's own threat value is the threshold for every later danger test and
            // for deciding whether to displace a commander stored in a town.
            var commanderThreatValue = _decisionInput.CommanderThreatValue.Get(commander).ThreatValue;

            if (!_decisionInput.ThreatMapShowsDanger(commander))
            {
                return;
            }
            if (CreateMoveAndStoreOption(commander, currentRegion, commanderThreatValue))
            {
                return;
            }
            if (CreateTeleportAndAvoidThreatOption(commander, currentRegion, commanderThreatValue))
            {
                return;
            }

            // Computed once and shared by both walking strategies. PointOnly caching is used
            // because only the reachable points matter, not full paths.
            var pointsWithinReach = _adventureFacade.Level.PointsWithinReach(commander.TeamId, commander.Position,
                commander.MovesLeft, PathfinderCacheType.PointOnly);
            if (CreateAvoidThreatOption(commander, commanderThreatValue, pointsWithinReach))
            {
                return;
            }
            if (CreateTeleportAndAvoidMostThreatOption(commander, currentRegion))
            {
                return;
            }
            CreateAvoidMostThreatOption(commander, pointsWithinReach);
        }

        /// <summary>
        /// Picks the cheapest reachable town or settlement in the current region that can store
        /// this commander. It adds a move-and-store option with false as its last argument and
        /// returns whether an option was added.
        /// </summary>
        private bool CreateMoveAndStoreOption(ICommanderState commander, IRegion<AdventureRegionData> currentRegion, float commanderThreatValue)
        {
            IMapEntity safestTownOrSettlement = null;
            float bestDistanceSquared = float.MaxValue;
            foreach (KeyValuePair<int, MapEntityRegionData> mapEntityKvp in currentRegion.Data.Entities)
            {
                var mapEntity = mapEntityKvp.Value.Entity;
                if (!mapEntity.Category.IsTownOrSettlement())
                {
                    continue;
                }

                if (!_adventureFacade.Commands.CanStoreCommander(commander.Id, mapEntity.Id))
                {
                    continue;
                }

                var mapEntityCommander = _adventureFacade.MapEntities.Get(mapEntity.Id);
                if (!mapEntityCommander.TryGetComponent<ICommanderStorageComponent>(out var commanderStorageComponent))
                {
                    continue;
                }

                // Check if there's already a more threatened commander in this town or settlement
                if (commanderStorageComponent.StoredCommanderId != -1)
                {
                    // An occupied town is usable only if this commander is more threatened than
                    // the occupant. For example, threat 10 may displace an occupant at 8, but not
                    // an occupant at 10.
                    var tempCommander = _adventureFacade.Commanders.Get(commanderStorageComponent.StoredCommanderId);
                    var tempCommanderThreatValue = _decisionInput.CommanderThreatValue.Get(tempCommander).ThreatValue;
                    if (tempCommanderThreatValue >= commanderThreatValue)
                    {
                        continue;
                    }
                }

                var path = _adventureFacade.Level.PointsInPath(commander.TeamId, commander.Position,
                    mapEntity.Position, PathfinderCacheType.Full);
                // Despite its name, bestDistanceSquared holds the path travel cost. For example,
                // towns costing 3 and 5 with 6 moves left give the town costing 3; a town costing
                // 7 would be skipped.
                if (!path.GetIsValid() || path[^1].travelCost > commander.MovesLeft || path[^1].travelCost >= bestDistanceSquared)
                {
                    continue;
                }

                safestTownOrSettlement = mapEntity;
                bestDistanceSquared = path[^1].travelCost;
            }

            if (safestTownOrSettlement == null)
            {
                return false;
            }

            var option = _aiPool.Option.Take<CommanderMoveAndStoreOption>();
            option.Reinitialize(commander, safestTownOrSettlement, false);
            _options.Add(option);
            return true;
        }

        /// <summary>
        /// Looks for a teleport effect in the current region that this commander can walk to this
        /// turn and that has a teleport action landing where the threat map shows no danger for
        /// this commander's threat value.
        /// </summary>
        private bool CreateTeleportAndAvoidThreatOption(ICommanderState commander, IRegion<AdventureRegionData> currentRegion, float commanderThreatValue)
        {
            IMapEntity targetTeleportEntity = null;
            CommanderTeleportAction targetTeleportAction = null;
            float bestDistanceSquared = float.MaxValue;
            foreach (KeyValuePair<int, MapEntityRegionData> mapEntityKvp in currentRegion.Data.Entities)
            {
                var mapEntity = mapEntityKvp.Value.Entity;
                // Only Effect-category entities with both a teleport component and an interactable
                // component qualify.
                if (mapEntity.Category != MapEntityCategory.Effect ||
                    !mapEntity.TryGetComponent<ITeleportComponent>(out var _) ||
                    !mapEntity.TryGetComponent<IInteractableComponent>(out var interactable))
                {
                    continue;
                }

                // See if the entrance to the teleport can be walked to
                PathNode[] path = null;
                // Takes the first interaction point reachable within MovesLeft, not the cheapest
                // one.
                foreach (var point in interactable.CalculatedInteractionPoints)
                {
                    var possiblePath = _adventureFacade.Level.PointsInPath(commander.TeamId, commander.Position,
                        point, PathfinderCacheType.Full);
                    if (!possiblePath.GetIsValid() || possiblePath[^1].travelCost > commander.MovesLeft)
                    {
                        continue;
                    }
                    path = possiblePath;
                    break;
                }
                if (!path.GetIsValid() || path[^1].travelCost >= bestDistanceSquared)
                {
                    continue;
                }

                // Get the teleport and check if it's safe at the destination
                CommanderTeleportAction teleportAction = null;
                // Among the entity's interaction actions, the first teleport action whose target
                // position is free of danger is chosen.
                var interactActions = _adventureFacade.MapEntities.Get<IAIMapEntity>(mapEntity.Id).GetInteractionActions(commander.Id);
                foreach (var interactionAction in interactActions)
                {
                    if (interactionAction is not CommanderTeleportAction action)
                    {
                        continue;
                    }
                    if (_decisionInput.ThreatMapShowsDanger(commander, commanderThreatValue, action.TargetPosition))
                    {
                        continue;
                    }
                    teleportAction = action;
                    break;
                }

                if (teleportAction == null)
                {
                    continue;
                }

                // The outer loop breaks here. The first qualifying teleport found while iterating
                // the region's entities is used, even if a later one would be cheaper.
                targetTeleportEntity = mapEntity;
                targetTeleportAction = teleportAction;
                bestDistanceSquared = path[^1].travelCost;
                break;
            }

            if (targetTeleportEntity == null)
            {
                return false;
            }

            var option = _aiPool.Option.Take<CommanderTeleportAndAvoidThreatOption>();
            option.Reinitialize(commander, targetTeleportEntity, targetTeleportAction);
            _options.Add(option);
            return true;
        }

        /// <summary>
        /// Walks the reachable points in the order given and picks the first one the threat map
        /// shows as free of danger for this commander's threat value.
        /// </summary>
        private bool CreateAvoidThreatOption(ICommanderState commander, float commanderThreatValue, PathNode[] pointsWithinReach)
        {
            Vector2Int? safestPositionInRange = null;
            foreach (var pathNode in pointsWithinReach)
            {
                var position = pathNode.point.ToVector2Int();
                if (!_decisionInput.ThreatMapShowsDanger(commander, commanderThreatValue, position))
                {
                    safestPositionInRange = position;
                    break;
                }
            }
            // If the first safe point is the commander's own position, moving gains nothing, so no
            // option is added and the caller moves on to the next strategy.
            if (!safestPositionInRange.HasValue || safestPositionInRange == commander.Position)
            {
                return false;
            }

            var option = _aiPool.Option.Take<CommanderAvoidThreatOption>();
            option.Reinitialize(commander, safestPositionInRange.Value, null);
            _options.Add(option);
            return true;
        }

        /// <summary>
        /// A fallback when no safe spot is reachable. It chooses the teleport whose destination
        /// lies farther from the nearest enemy commander than the commander does now.
        /// </summary>
        private bool CreateTeleportAndAvoidMostThreatOption(ICommanderState commander, IRegion<AdventureRegionData> currentRegion)
        {
            var enemyCommanders = _decisionInput.GetEnemyCommanders(commander);

            // Get distance to the closest enemy commander
            var closestEnemyDistance = float.MaxValue;
            // Straight-line distance between grid positions is used, not path cost. With no enemy
            // commanders this stays at float.MaxValue, and no teleport can beat it.
            foreach (var enemyCommander in enemyCommanders)
            {
                var distance = Vector2Int.Distance(commander.Position, enemyCommander.Position);
                if (distance < closestEnemyDistance)
                {
                    closestEnemyDistance = distance;
                }
            }

            IMapEntity targetTeleportEntity = null;
            CommanderTeleportAction targetTeleportAction = null;
            foreach (KeyValuePair<int, MapEntityRegionData> mapEntityKvp in currentRegion.Data.Entities)
            {
                var mapEntity = mapEntityKvp.Value.Entity;
                if (mapEntity.Category != MapEntityCategory.Effect ||
                    !mapEntity.TryGetComponent<ITeleportComponent>(out var _) ||
                    !mapEntity.TryGetComponent<IInteractableComponent>(out var interactable))
                {
                    continue;
                }

                // See if the entrance to the teleport can be walked to
                PathNode[] path = null;
                foreach (var point in interactable.CalculatedInteractionPoints)
                {
                    var possiblePath = _adventureFacade.Level.PointsInPath(commander.TeamId, commander.Position, point,
                        PathfinderCacheType.Full);
                    // Beyond the checks in CreateTeleportAndAvoidThreatOption, the path must also
                    // have a valid end point for this team.
                    if (!_adventureFacade.Level.TryGetLastValidEndPoint(possiblePath, commander.TeamId, out var _) ||
                        !possiblePath.GetIsValid() || possiblePath[^1].travelCost > commander.MovesLeft)
                    {
                        continue;
                    }
                    path = possiblePath;
                    break;
                }
                if (!path.GetIsValid())
                {
                    continue;
                }

                var interactActions = _adventureFacade.MapEntities.Get<IAIMapEntity>(mapEntity.Id).GetInteractionActions(commander.Id);
                foreach (var interactionAction in interactActions)
                {
                    if (interactionAction is not CommanderTeleportAction teleportAction)
                    {
                        continue;
                    }
                    // Find the closest enemy
                    var potentialClosestEnemyDistance = float.MaxValue;
                    foreach (var enemyCommander in enemyCommanders)
                    {
                        var distance = Vector2Int.Distance(teleportAction.TargetPosition, enemyCommander.Position);
                        if (distance < potentialClosestEnemyDistance)
                        {
                            potentialClosestEnemyDistance = distance;
                        }
                    }

                    // The bar starts at the current nearest-enemy distance and rises with each
                    // choice. For example, with the nearest enemy now at 4, a destination at 7 is
                    // taken and raises the bar to 7, so a later one at 6 is rejected.
                    if (potentialClosestEnemyDistance > closestEnemyDistance)
                    {
                        targetTeleportEntity = mapEntity;
                        targetTeleportAction = teleportAction;
                        closestEnemyDistance = potentialClosestEnemyDistance;
                    }
                }
            }

            if (targetTeleportEntity == null)
            {
                return false;
            }

            var option = _aiPool.Option.Take<CommanderTeleportAndAvoidThreatOption>();
            option.Reinitialize(commander, targetTeleportEntity, targetTeleportAction);
            _options.Add(option);
            return true;
        }

        /// <summary>
        /// The last fallback: among reachable points, it picks the one whose nearest enemy
        /// commander is farthest away.
        /// </summary>
        private bool CreateAvoidMostThreatOption(ICommanderState commander, PathNode[] pointsWithinReach)
        {
            var enemyCommanders = _decisionInput.GetEnemyCommanders(commander);

            Vector2Int? safestPositionInRange = null;
            float mostThreatenedDistance = 0;
            foreach (var pathNode in pointsWithinReach)
            {
                var position = pathNode.point.ToVector2Int();

                // Find the closest enemy
                var potentialClosestEnemyDistance = float.MaxValue;
                foreach (var enemyCommander in enemyCommanders)
                {
                    var distance = Vector2Int.Distance(position, enemyCommander.Position);
                    if (distance < potentialClosestEnemyDistance)
                    {
                        potentialClosestEnemyDistance = distance;
                    }
                }

                // For example, a point whose nearest enemy is at 3 is replaced by one at 5. With
                // no enemies, the first point scores float.MaxValue and no later point beats it.
                if (potentialClosestEnemyDistance > mostThreatenedDistance)
                {
                    safestPositionInRange = position;
                    mostThreatenedDistance = potentialClosestEnemyDistance;   
                }
            }
            // No option is added when there were no reachable points or when the best point is
            // where the commander already stands.
            if (!safestPositionInRange.HasValue || safestPositionInRange == commander.Position)
            {
                return false;
            }

            var option = _aiPool.Option.Take<CommanderAvoidThreatOption>();
            option.Reinitialize(commander, safestPositionInRange.Value, null);
            _options.Add(option);
            return true;
        }
        
        /// <summary>
        /// Offers to leave the storage building only when the commander is stored, the threat map
        /// shows no danger, it is not hunkering down, and its building is not one that still needs
        /// defending.
        /// </summary>
        private void CreateEjectCommanderOption(ICommanderState commander, IRegion<AdventureRegionData> currentRegion)
        {
            if (!commander.IsStoredInBuilding())
            {
                return;
            }

            if (_decisionInput.ThreatMapShowsDanger(commander))
            {
                return;
            }

            if (_decisionInput.CommanderRegion.Get(commander).SelectedReason == SelectReason.HunkerDown)
            {
                return;
            }

            // Uses the same defend test as CreateDefendTownOrSettlementOption, so a commander is
            // not ejected from a building it would be sent straight back to.
            var shouldStay = GetTownsOrSettlementsToDefend(commander, currentRegion);

            var currentStorage = _adventureFacade.MapEntities.Get(commander.StoredBuildingId);
            if (shouldStay.Contains(currentStorage))
            {
                return;
            }

            var option = _aiPool.Option.Take<EjectCommanderOption>();
            option.Reinitialize(commander, currentStorage);
            _options.Add(option);
        }

        /// <summary>
        /// Passes the entity's first interaction action, or null if there is none, to the trade
        /// option.
        /// </summary>
        private IAiOption<IDecisionInput> CreateArtifactMarketOption(ICommanderState commander, IMapEntity entity)
        {
            var option = _aiPool.Option.Take<CommanderMoveAndTradeAtArtifactMarketOption>();
            var action = _adventureFacade.MapEntities.Get<IAIMapEntity>(entity.Id).GetInteractionActions(commander.Id)
                .FirstOrDefault();
            option.Reinitialize(commander, entity, action);

            return option;
        }

        private IAiOption<IDecisionInput> CreateRepairTroopDwellingOption(ICommanderState commander, IMapEntity entity)
        {
            var option = _aiPool.Option.Take<CommanderMoveAndRepairTroopDwellingOption>();
            option.Reinitialize(commander, entity);
            return option;
        }

        private IAiOption<IDecisionInput> CreatePillageTroopDwellingOption(ICommanderState commander, IMapEntity entity)
        {
            var option = _aiPool.Option.Take<CommanderMoveAndPillageTroopDwellingOption>();
            option.Reinitialize(commander, entity);
            return option;
        }

        /// <summary>
        /// The give and take helpers both use the transfer option. Only the TransferMode argument
        /// sets the direction, and the moving commander is always the first argument.
        /// </summary>
        private IAiOption<IDecisionInput> CreateMoveAndGiveTroopsOption(ICommanderState commanderThatMovesAndGives, ICommanderState commanderToGiveTo)
        {
            var option = _aiPool.Option.Take<CommanderMoveAndTransferTroopsOption>();
            option.Reinitialize(commanderThatMovesAndGives, commanderToGiveTo, CommanderMoveAndTransferTroopsOption.TransferMode.Give);
            return option;
        }

        private IAiOption<IDecisionInput> CreateMoveAndTakeTroopsOption(ICommanderState commanderThatMoveAndTakes, ICommanderState commanderToTakeFrom)
        {
            var option = _aiPool.Option.Take<CommanderMoveAndTransferTroopsOption>();
            option.Reinitialize(commanderThatMoveAndTakes, commanderToTakeFrom, CommanderMoveAndTransferTroopsOption.TransferMode.Take);
            return option;
        }

        /// <summary>
        /// Builds a move-and-tutor option toward another commander. GetOptions adds one for each
        /// other same-team commander in the current region.
        /// </summary>
        private IAiOption<IDecisionInput> CreateTutorOption(ICommanderState commander, ICommanderState otherCommander)
        {
            var tutorOption = _aiPool.Option.Take<CommanderMoveAndTutorOption>();
            tutorOption.Reinitialize(commander, otherCommander);
            return tutorOption;
        }

        private IAiOption<IDecisionInput> CreateRecruitmentOption(ICommanderState commander, IMapEntity entity)
        {
            var option = _aiPool.Option.Take<CommanderMoveAndRecruitAtMapEntityOption>();
            option.Reinitialize(commander, entity);
            return option;
        }

        /// <summary>
        /// The interaction action is passed through as given. AddGatherOption calls this once for
        /// every action the entity offers.
        /// </summary>
        private IAiOption<IDecisionInput> CreateGatherOption(ICommanderState commander, IMapEntity entity,
            IAiAction interaction)
        {
            var option = _aiPool.Option.Take<CommanderMoveAndGatherMapEntityOption>();
            option.Reinitialize(commander, entity, interaction);
            return option;
        }

        /// <summary>
        /// Matches the exact runtime type CommanderInteractAction, so subclasses are not picked.
        /// Returns null when no such action exists, and AddConquerOption then adds nothing.
        /// </summary>
        private IAiOption<IDecisionInput> CreateConquerOption(ICommanderState commander, IMapEntity entity)
        {
            var interaction = _adventureFacade.MapEntities.Get<IAIMapEntity>(entity.Id).GetInteractionActions(commander.Id).FirstOrDefault(i => i.GetType() == typeof(CommanderInteractAction));
            if (interaction != default)
            {
                var option = _aiPool.Option.Take<CommanderMoveAndConquerMapEntityOption>();
                option.Reinitialize(commander, entity, interaction);
                return option;
            }

            return null;
        }

        /// <summary>
        /// Searches for the same exact CommanderInteractAction type as CreateConquerOption. Returns
        /// null when none exists, and AddGateKeyOption filters that out.
        /// </summary>
        private IAiOption<IDecisionInput> CreateGateKeyOption(ICommanderState commander, IMapEntity entity)
        {
            var actions = _adventureFacade.MapEntities.Get<IAIMapEntity>(entity.Id).GetInteractionActions(commander.Id);
            
            IAiAction interaction = null;
            foreach (var action in actions)
            {
                if (action.GetType() == typeof(CommanderInteractAction))
                {
                    interaction = action;
                    break;
                }
            }

            if (interaction != default)
            {
                var option = _aiPool.Option.Take<CommanderMoveAndUseGateKeyOption>();
                option.Reinitialize(commander, entity, interaction);
                return option;
            }

            return null;
        }

        /// <summary>
        /// These two wrappers add the transfer options without any id check. Duplicates are
        /// prevented only because AddCommon visits each region once.
        /// </summary>
        private void AddMoveAndGiveTroopsOption(ICommanderState commanderThatMoveAndGives, ICommanderState commanderToGiveTo)
        {
            _options.Add(CreateMoveAndGiveTroopsOption(commanderThatMoveAndGives, commanderToGiveTo));
        }

        private void AddMoveAndTakeTroopsOption(ICommanderState commanderThatMoveAndTake, ICommanderState commanderToTakeFrom)
        {
            _options.Add(CreateMoveAndTakeTroopsOption(commanderThatMoveAndTake, commanderToTakeFrom));
        }


        /// <summary>
        /// Each target commander is attacked through at most one option per call, whether it was
        /// found at a hostile door or in a region scan.
        /// </summary>
        private void AddAttackCommanderOption(ICommanderState commander, ICommanderState commanderToAttack)
        {
            if (!_commanderRegisteredForAttack.Add(commanderToAttack.Id))
            {
                return;
            }
            var option = _aiPool.Option.Take<CommanderMoveAndAttackOption>();
            option.Reinitialize(commander, commanderToAttack);
            _options.Add(option);
        }

        /// <summary>
        /// The id is registered before the option is built. An entity without a suitable
        /// interaction is therefore not retried from another region in the same call.
        /// </summary>
        private void AddConquerOption(ICommanderState commander, IMapEntity entity)
        {
            if (!_entityRegisteredForAttack.Add(entity.Id))
            {
                return;
            }

            var option = CreateConquerOption(commander, entity);
            if (option != default)
            {
                _options.Add(option);
            }
        }

        /// <summary>
        /// This duplicate check shares its set across the Recruit reason, owned recruitment
        /// entities and spontaneous recruitment locations found in regions.
        /// </summary>
        private void AddRecruitmentOption(ICommanderState commander, IMapEntity entity)
        {
            if (!_entityRegisteredForRecruitment.Add(entity.Id))
            {
                return;
            }
            _options.Add(CreateRecruitmentOption(commander, entity));
        }

        /// <summary>
        /// Adds one gather option for each interaction action the AI version of the entity offers.
        /// If that version cannot be found, it logs an error and adds none.
        /// </summary>
        private void AddGatherOption(ICommanderState commander, IMapEntity entity)
        {
            if (!_entityRegisteredForGather.Add(entity.Id))
            {
                return;
            }

            var entityWithActions = _adventureFacade.MapEntities.Get<IAIMapEntity>(entity.Id);
            if (entityWithActions != null)
            {
                var actions = entityWithActions.GetInteractionActions(commander.Id);
                foreach (var action in actions)
                {
                    _options.Add(CreateGatherOption(commander, entity, action));
                }
            }
            else 
            {
                UnityEngine.Debug.LogError($"Could not get ai version of a map entity for entity({entity.Id}):{entity.NameKey} at position: {entity.Position}");
            }

        }
        
        /// <summary>
        /// Adds one move-and-teleport option for each teleport action the entity offers. Actions of
        /// other types are ignored.
        /// </summary>
        private void AddTeleportOptions(ICommanderState commander, IMapEntity entity)
        {
            var entityWithActions = _adventureFacade.MapEntities.Get<IAIMapEntity>(entity.Id);
            var actions = entityWithActions.GetInteractionActions(commander.Id);
            foreach (var action in actions)
            {
                if (action is CommanderTeleportAction teleportAction)
                {
                    var option = _aiPool.Option.Take<CommanderMoveAndTeleportOption>();
                    option.Reinitialize(commander, entity, teleportAction);
                    _options.Add(option);
                }
            }
    
        }
        private void AddGateKeyOption(ICommanderState commander, IMapEntity entity)
        {
            var option = CreateGateKeyOption(commander, entity);
            if (option != default)
            {
                _options.Add(option);
            }
        }

        private void AddArtifactMarketOption(ICommanderState commander, IMapEntity entity)
        {
            var option = CreateArtifactMarketOption(commander, entity);
            if (option != default)
            {
                _options.Add(option);
            }
        }

        private void AddRepairBuildingOption(ICommanderState commander, IMapEntity entity)
        {
            _options.Add(CreateRepairBuildingOption(commander, entity));
        }

        /// <summary>
        /// A region counts as reachable when it is the commander's own region or when a
        /// nearest-safe path toward its first tile has at least one node.
        /// </summary>
        private bool CanReach(ICommanderState commander, IRegion<AdventureRegionData> region)
        {
            var vagabondRegion = _aiTerrain.GetRegion(commander);
            if (vagabondRegion.Id == region.Id)
            {
                return true;
            }

            // The region's first tile serves only as the target position for the path query.
            var nearestSafeRegionData =
                _decisionInput.NearestSafeRegionPath.Get(commander, vagabondRegion, region,
                    region.Tiles.First());
            return nearestSafeRegionData.Path.Any();
        }

        /// <summary>
        /// Lists the nearby owned towns and settlements, not held by another commander, that an
        /// enemy roaming threat in a nearby region could reach with its full movement. A town
        /// appears once for each region that qualifies, so it can be listed more than once.
        /// </summary>
        private List<IMapEntity> GetTownsOrSettlementsToDefend(ICommanderState commander, IRegion<AdventureRegionData> currentRegion)
        {
            var towns = new List<IMapEntity>();
            var nearbyTownsOrSettlements = GetNearbyTownsOrSettlements(commander, currentRegion);
            foreach (var nearbyTownOrSettlement in nearbyTownsOrSettlements)
            {
                // A building that already stores a different commander is left to that commander.
                // One that stores this commander is still considered.
                var storedCommander = _adventureFacade.MapEntities.GetStoredCommander(nearbyTownOrSettlement.Id);
                if (storedCommander != null && storedCommander.Id != commander.Id)
                {
                    continue;
                }

                // Find a neighbour region of this town, worth defending
                foreach (var nearbyRegion in _aiTerrain.GetNearbyRegions(nearbyTownOrSettlement))
                {
                    // Regions whose largest roaming threat counts as a safe player opponent are
                    // ignored, as are those for which IsSafe returns false.
                    var nearbyRegionThreatData = _decisionInput.RegionRoamingThreat.Get(commander, nearbyRegion);
                    if (nearbyRegionThreatData.LargestThreat.IsSafePlayerOpponent())
                    {
                        continue;
                    }

                    if (!_decisionInput.IsSafe(nearbyRegionThreatData.Commander, nearbyTownOrSettlement))
                    {
                        continue;
                    }

                    // The threat's reach uses its full movement stat rather than moves left, so it
                    // covers what the threat could do on a full turn.
                    var pointsWithinReach = _adventureFacade.Level.PointsWithinReach(
                        nearbyRegionThreatData.Commander.TeamId,
                        nearbyRegionThreatData.Commander.Position,
                        nearbyRegionThreatData.Commander.Stats
                            .Movement.GetValue(), PathfinderCacheType.PointOnly);
                    var targetIsInReach = false;

                    // A town with walls above level 1 is reached through its wall-gate child
                    // entities. Every other town or settlement is reached through its interaction
                    // points.
                    var hasComponent = nearbyTownOrSettlement.TryGetComponent<IWallsComponent>(out var wallsComponent);
                    if (nearbyTownOrSettlement.Category == MapEntityCategory.Town &&
                        hasComponent && wallsComponent.Level > 1)
                    {
                        var entityTargets = _adventureFacade.MapEntities.GetChildEntities(nearbyTownOrSettlement.Id);
                        foreach (var entityTarget in entityTargets)
                        {
                            if (entityTarget.Category != MapEntityCategory.TownWallGate)
                            {
                                continue;
                            }

                            // The target counts as in reach if any point next to a gate falls
                            // within the threat's reachable points.
                            foreach (var telePoint in entityTarget.Position.GetNeighbourPoints())
                            {
                                if (!pointsWithinReach.ContainsPoint(telePoint))
                                {
                                    continue;
                                }

                                targetIsInReach = true;
                                break;
                            }

                            if (targetIsInReach)
                            {
                                break;
                            }
                        }
                    }
                    else
                    {
                        // For unwalled targets, a point next to any interaction point is enough to
                        // count as reachable.
                        var townInteractionPoints = nearbyTownOrSettlement
                            .GetComponent<IInteractableComponent>()
                            .CalculatedInteractionPoints;
                        foreach (var point in townInteractionPoints)
                        {
                            foreach (var telePoint in point.GetNeighbourPoints())
                            {
                                if (!pointsWithinReach.ContainsPoint(telePoint))
                                {
                                    continue;
                                }

                                targetIsInReach = true;
                                break;
                            }

                            if (targetIsInReach)
                            {
                                break;
                            }
                        }
                    }

                    if (targetIsInReach)
                    {
                        towns.Add(nearbyTownOrSettlement);
                    }
                }
            }

            return towns;
        }

        /// <summary>
        /// Collects the team's towns and settlements that lie in the current region. It also
        /// collects walled towns (wall level above 1) that can be reached from the current region
        /// within two door steps through a wall gate.
        /// </summary>
        private List<IMapEntity> GetNearbyTownsOrSettlements(ICommanderState commander, IRegion<AdventureRegionData> currentRegion)
        {
            var townsAndSettlements = new List<IMapEntity>();

            // Towns are listed first and settlements after them, which fixes the order that the
            // defend scoring sees on ties.
            var towns = _adventureFacade.MapEntities.GetAllOwnedEntitiesWithinCategory(commander.TeamId, MapEntityCategory.Town).ToList();
            towns.AddRange(_adventureFacade.MapEntities.GetAllOwnedEntitiesWithinCategory(commander.TeamId, MapEntityCategory.Settlement).ToList());
            foreach (var town in towns)
            {
                var townRegion = _aiTerrain.GetRegion(town);
                if (townRegion.Id == currentRegion.Id)
                {
                    townsAndSettlements.Add(town);
                    continue;
                }

                // Outside the current region, only towns with walls above level 1 are considered.
                // Settlements and low-walled towns elsewhere are dropped.
                if (town.Category != MapEntityCategory.Town ||
                    !town.TryGetComponent<IWallsComponent>(out var wallsComponent) || wallsComponent.Level <= 1)
                {
                    continue;
                }

                // Only door neighbours whose door is a town wall gate count. The town is added if
                // that gate region is the current region, or if one of the gate region's own door
                // neighbours is.
                foreach (var neighbourRegion in townRegion.DoorNeighbours)
                {
                    if (neighbourRegion.Door.DoorType != DoorType.TownWallGate)
                    {
                        continue;
                    }

                    if (neighbourRegion.Id == currentRegion.Id)
                    {
                        townsAndSettlements.Add(town);
                        break;
                    }

                    var isTownRegionNeighbourOfCommanderRegion = false;
                    foreach (var innerNeighbour in neighbourRegion.DoorNeighbours)
                    {
                        if (innerNeighbour.Id != currentRegion.Id)
                        {
                            continue;
                        }

                        isTownRegionNeighbourOfCommanderRegion = true;
                        break;
                    }

                    if (!isTownRegionNeighbourOfCommanderRegion)
                    {
                        continue;
                    }

                    townsAndSettlements.Add(town);
                    break;
                }
            }

            return townsAndSettlements;
        }

        /// <summary>
        /// Stores the blackboard handed in through the knowledge-source interface.
        /// </summary>
        public void Configure(IBlackboard blackboard)
        {
            Blackboard = blackboard;
        }
    }
}
