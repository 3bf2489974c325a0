/*
 * Answers the adventure-map AI's questions about commanders, teams, map entities and regions by
 * combining injected game lookups with per-commander and per-region decision inputs, each read
 * through Get. Blackboard-dependent queries (assault permission, exhaustion, hunker-down choices,
 * wanted doors) need Configure to have supplied a blackboard first. Region selection is checked
 * top-down: GuaranteedToKeepCurrentlySelectedRegion calls IsCurrentlySelectedRegionValid, which
 * dispatches on the selection reason to a relevance check. Those checks call entity-level
 * candidate tests built from partnership and claim-ownership helpers, plus safety tests that map
 * threat levels to thresholds. Dispose clears and drops the decision inputs it lists.
 */
using System.Collections.Generic;
using System.Linq;
using Fennelia.UtilityAI;
using Fennelia.UtilityAI.Blackboard;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Commander;
using SongsOfConquest.Regions;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Ai.Adventure
{
    /// <summary>
    /// Implements the decision-input and knowledge-source contracts so the utility AI can score
    /// adventure actions against it; all dependencies arrive through injected members rather than a
    /// constructor.
    /// </summary>
    public class AdventureDecisionInput : System.IDisposable, IDecisionInput, IKnowledgeSource
    {
        /// <summary>
        /// Read directly for the fired scripted triggers in CheckScriptedCondition and for the
        /// neutral team id in IsClaimedByEnemy.
        /// </summary>
        [Inject] private IAdventureState _adventureState;

        [Inject] public ICommonAdventureFacade AdventureFacade { get; }
        [Inject] public IBacteriaLookup BacteriaLookup { get; }
        [Inject] public ITroopLookup TroopLookup { get; }

        [Inject] public IAiTerrain Terrain { get; }
        [Inject] public IAiPool Pool { get; }
        [Inject] public IBacteriaLookup Bacteria { get; }
        [Inject] public IFactionLookup Faction { get; }
        [Inject] public IWielderLookup WielderLookup { get; }
        [Inject] public IAiExpenses Expenses { get; }
        [Inject] public PriorityBudget Budget { get; }
        [Inject] public PriorityBudgetLifecycle BudgetLifecycle { get; }
        [Inject] public IAiThreatMapManager ThreatMapManager { get; }
        [Inject] public IThreatLevelUtility ThreatLevelUtility { get; }
        
        /// <summary>
        /// Sub-inputs have private setters so Dispose can null them after clearing; the methods
        /// below query them with Get, keyed by commander, entity or region.
        /// </summary>
        [Inject] public StandGuardDecisionInput StandGuard { get; private set; }
        [Inject] public ScriptedRecruitmentDecisionInput ScriptedRecruitment { get; private set; }
        [Inject] public ModifyThreatPerceptionDecisionInput ModifyThreatPerception { get; private set; }
        [Inject] public CommanderThreatValueDecisionInput CommanderThreatValue { get; private set; }
        [Inject] public CommanderThreatLevelDecisionInput CommanderThreatLevel { get; private set; }
        [Inject] public RegionRoamingThreatDecisionInput RegionRoamingThreat { get; private set; }
        [Inject] public MapEntityThreatLevelDecisionInput MapEntityThreatLevel {get; private set;}
        [Inject] public CommanderArmyValueDecisionInput CommanderArmyValue { get; private set; }
        [Inject] public ArmyRecruitmentDecisionInput ArmyRecruitment { get; private set; }
        [Inject] public CommanderRecruitmentScoreAtEntityDecisionInput CommanderRecruitmentScoreAtEntity { get; private set; }
        [Inject] public TheoreticalMaxTroopValueDecisionInput TroopMaxValue { get; private set; }
        [Inject] public MapEntityRegionDecisionInput MapEntityRegion {get; private set;}
        [Inject] public CommanderRegionDecisionInput CommanderRegion {get; private set;}
        [Inject] public RegionExploreValueScoreDecisionInput RegionExploreScore {get; private set;}
        [Inject] public RegionTraversalCostDecisionInput RegionTraversalCost {get; private set;}
        [Inject] public AdjacentExplorableRegions AdjacentExplorableRegions { get; private set; }
        [Inject] public NearestSafeRegionPathDecisionInput NearestSafeRegionPath {get; private set;}
        [Inject] public GrudgeDecisionInput Grudge {get; private set;}
        [Inject] public ResourceNeedScoreDecisionInput ResourceNeedScore { get; private set; }
        [Inject] public CommanderReviveDecisionInput CommanderRevive { get; private set; }
        [Inject] public CommanderSpecializationDecisionInput CommanderSpecialization { get; private set; }
        [Inject] public PredicamentsDecisionInput Predicaments { get; private set; }
        [Inject] public EconomyDecisionInput Economy { get; private set; }
        [Inject] public BuildingDecisionInput Buildings { get; private set; }
        [Inject] public PreferenceDecisionInput Preference { get; private set; }
        [Inject] public MapEntityRecruitableTroopsDecisionInput MapEntityRecruitableTroops { get; private set; }
        [Inject] public CommanderThreatDecisionInput CommanderThreat { get; private set; }

        /// <summary>
        /// The defence the commander would meet at the map entity, inside or outside it.
        /// </summary>
        public DefenseData CheckDefense(IMapEntity mapEntity, ICommanderState commander)
        {
            // Copies the inside and outside parts of the map-entity threat level field by field
            // into DefenseData entries, so callers get guard state, threat and guardians without
            // handling the threat-level type.
            var threat = MapEntityThreatLevel.Get(commander, mapEntity);
            return new DefenseData(
                new DefenseData.Entry(threat.Inside.IsGuarded, threat.Inside.Threat, threat.Inside.Guardians),
                new DefenseData.Entry(threat.Outside.IsGuarded, threat.Outside.Threat, threat.Outside.Guardians));
        }
        
        /// <summary>
        /// Fixed at true with no setter, so this input is never switched off through this property.
        /// </summary>
        public bool IsEnabled { get; } = true;
        /// <summary>
        /// Null until Configure runs; IsAllowedToAssault, CanMoveOrInteract,
        /// IsChosenForHunkeringDown and DoesTeamNeedEntityInteractedWith all dereference it.
        /// </summary>
        public IBlackboard Blackboard { get; private set; }

        public void Dispose()
        {
            // Each input is cleared before its reference is set to null, so the instance empties
            // what it holds before this object lets go of it; after Dispose, any method here that
            // reads a nulled input would throw.
            Grudge.Clear();
            Grudge = null;
            
            CommanderThreatLevel.Clear();
            CommanderThreatLevel = null;
            
            CommanderRegion.Clear();
            CommanderRegion = null;
            
            CommanderRevive.Clear();
            CommanderRevive = null;
            
            CommanderSpecialization.Clear();
            CommanderSpecialization = null;

            CommanderThreatValue.Clear();
            CommanderThreatValue = null;
            
            CommanderArmyValue.Clear();
            CommanderArmyValue = null;

            RegionExploreScore.Clear();
            RegionExploreScore = null;

            MapEntityRegion.Clear();
            MapEntityRegion = null;
            
            MapEntityThreatLevel.Clear();
            MapEntityThreatLevel = null;

            ResourceNeedScore.Clear();
            ResourceNeedScore = null;
            
            RegionTraversalCost.Clear();
            RegionTraversalCost = null;
            
            NearestSafeRegionPath.Clear();
            NearestSafeRegionPath = null;
            
            RegionRoamingThreat.Clear();
            RegionRoamingThreat = null;
            
            ArmyRecruitment.Clear();
            ArmyRecruitment = null;
            
            TroopMaxValue.Clear();
            TroopMaxValue = null;
            
            Predicaments.Clear();
            Predicaments = null;
            
            StandGuard.Clear();
            StandGuard = null;
            
            ScriptedRecruitment.Clear();
            ScriptedRecruitment = null;
        }
        
        public void Configure(IBlackboard blackboard)
        {
            // Must run before any blackboard-reading query; calling it again simply replaces the
            // blackboard used from then on.
            Blackboard = blackboard;
        }
        
        public IEnumerable<CommanderRegionDecisionInput.Data> GetSelectedRegions(ITeamState team)
        {
            // Lazily yields per-commander region data, skipping commanders with no selected
            // region, so consumers such as IsRegionBusy can read SelectedRegion.Id without a null
            // check.
            foreach(var commander in AdventureFacade.Commanders.GetForTeam(team.Id))
            {
                var data = CommanderRegion.Get(commander);
                if (data.SelectedRegion != null)
                {
                    yield return data;
                }
            }
        }

        public bool AreEnemyPlayers(ICommanderState commander1, ICommanderState commander2)
        {
            // Resolves both commanders' teams by id and defers the hostility rule to
            // AreEnemyTeams.
            var team1 = AdventureFacade.Teams.Get(commander1.TeamId);
            var team2 = AdventureFacade.Teams.Get(commander2.TeamId);
            return AreEnemyTeams(team1, team2);
        }

        public bool AreEnemyTeams(ITeamState team1, ITeamState team2)
        {
            // Neutral teams are never treated as enemies here, even though they can still be
            // fought; IsSafe handles neutrals through a separate threshold.
            if (team1.GetIsNeutral() || team2.GetIsNeutral())
            {
                return false;
            }
            // Two non-neutral teams count as enemies exactly when they are not in a partnership.
            return !AdventureFacade.Teams.IsInPartnership(team1.Id, team2.Id);
        }
        
        /// <summary>
        /// Check whether the entity's current state allows us to conquer it, and that it's current conquerable state (ownership)
        /// is enemy owned.
        /// </summary>
        public bool IsConquerableCandidate(ICommanderState commander, IMapEntity entity)
        {
            // Towns and settlements are judged on themselves; every category other than these and
            // gates falls through to false.
            if (entity.Category.IsTownOrSettlement())
            {
                if (IsAllowedToInteract(commander, entity) && IsAllowedToClaim(commander, entity) && IsClaimedByEnemy(commander, entity))
                {
                    return true;
                }
            }
            else if (entity.Category == MapEntityCategory.TownWallGate)
            {
                // A gate has no ownership of its own here: interaction is checked on the gate, but
                // claim permission and enemy ownership are read from its parent town, so a gate of
                // an enemy town qualifies.
                var parentEntity = AdventureFacade.MapEntities.GetParentEntity(entity);
                if (IsAllowedToInteract(commander, entity) && IsAllowedToClaim(commander, parentEntity) && IsClaimedByEnemy(commander, parentEntity))
                {
                    return true;
                }
            }
            return false;
        }
        
        /// <summary>
        /// Identify if the entity is an entity we should defend if another enemy is near
        /// </summary>
        public bool IsDefendableCandidate(ICommanderState commander, IMapEntity entity)
        {
            // Only towns and settlements can be defended; ShouldDefend then requires partner
            // original ownership plus occupation or a nearby enemy.
            if (entity.Category.IsTownOrSettlement())
            {
                if (ShouldDefend(commander, entity))
                {
                    return true;
                }
            }
            return false;
        }

        public bool HasExplorationValue(ICommanderState commander, IMapEntity entity)
        {
            // The team is needed because intrinsic value depends on team-specific needs such as
            // wanted gate keys.
            var team = AdventureFacade.Teams.Get(commander.TeamId);

            // The team-level value test runs before the commander-specific interaction test, so
            // worthless entities are rejected without touching interaction rules.
            if (!HasIntrinsicValue(entity, team))
            {
                return false;
            }
            
            if (!IsAllowedToInteract(commander, entity))
            {
                return false;
            }

            return true;
        }
        
        public bool IsInEnemyZoneOfControl(ICommanderState commander, IMapEntity entity)
        {
            // Looks up whichever commander stands on the entity's position as seen by this
            // commander's team; true only when one is there and its team is not a partner.
            var commanderAtEntity = AdventureFacade.Commanders.GetAtPoint(commander.TeamId, entity.Position);
            return commanderAtEntity != null && !AdventureFacade.Teams.IsInPartnership(commander.TeamId, commanderAtEntity.TeamId);
        }

        public bool IsAllowedToInteract(ICommanderState commander, IMapEntity entity)
        {
            // Both gates must pass: the team must be permitted to interact with the entity at all,
            // and the entity itself must accept this particular commander.
            if (!AdventureFacade.MapEntities.CanTeamInteractWithMapEntity(commander.TeamId, entity))
            {
                return false;
            }

            if (!entity.CanInteract(commander.Id))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Whether a commander regards a region as safe to enter for roaming needs.
        /// </summary>
        public bool IsSafe(ICommanderState commanderThatChecks, IRegion<AdventureRegionData> region)
        {
            // Always consider for the commander given
            var roamingThreat = RegionRoamingThreat.Get(commanderThatChecks, region);
            // Region safety depends only on the largest roaming threat measured for this commander
            // and always uses the player-opponent threshold, whoever owns that threat.
            return roamingThreat.LargestThreat.IsSafePlayerOpponent();
        }

        /// <summary>
        /// Whether a commander regards the entity both the entity inside it and outside of it as safe to interact with.
        /// </summary>
        public bool IsSafe(ICommanderState commanderThatChecks, IMapEntity entity, bool includeDefendingCommander = true)
        {
            // includeDefendingCommander is passed through so callers can judge the entity with or
            // without a commander defending it.
            var mapEntityThreatLevel = MapEntityThreatLevel.Get(commanderThatChecks, entity, includeDefendingCommander);

            var isSafeInside = true;
            if (mapEntityThreatLevel.Inside.IsGuarded)
            {
                // For a gate, ownership is read from its parent town, since the garrison inside
                // belongs to the town.
                var entityToCheck = entity.Category == MapEntityCategory.TownWallGate ? AdventureFacade.MapEntities.GetParentEntity(entity) : entity;
            
                // Entities claimed by a non-neutral team are judged against the stricter
                // player-opponent threshold; unclaimed or neutral-held ones use the hostile-threat
                // threshold relative to the checking team.
                if (entityToCheck.TryGetComponent(out IClaimableComponent claimable) &&
                    claimable.IsClaimed && !AdventureFacade.Teams.Get(claimable.ClaimedTeamId).GetIsNeutral()) 
                {
                    // Our assumption is that we will win over this
                    isSafeInside = mapEntityThreatLevel.Inside.Threat.IsSafePlayerOpponent();
                    if (!isSafeInside)
                    {
                        // Fallback when the normal test fails: the inside threat is still accepted
                        // if endgame data on the blackboard allows this team to assault and the
                        // threat passes the assault threshold.
                        isSafeInside = IsAllowedToAssault(commanderThatChecks) && mapEntityThreatLevel.Inside.Threat.IsSafePlayerOpponentToAssault();
                    }
                }
                else
                {
                    var team = AdventureFacade.Teams.Get(commanderThatChecks.TeamId);
                    // Hostile-threat safety takes the checking commander's team, so the verdict
                    // can differ between teams facing the same guard.
                    isSafeInside = mapEntityThreatLevel.Inside.Threat.IsSafeHostileThreat(team);
                }
            }
            
            var isSafeOutside = true;
            if (mapEntityThreatLevel.Outside.IsGuarded)
            {
                // Every outside guardian must be safe to fight; the loop stops at the first unsafe
                // one, and with no guardians the outside stays safe.
                foreach (var guard in mapEntityThreatLevel.Outside.Guardians)
                {
                    isSafeOutside = IsSafe(commanderThatChecks, guard);
                    if (!isSafeOutside)
                    {
                        break;
                    }
                }
            }
            
            // The entity is safe only when both the inside guard and every outside guardian pass.
            return isSafeInside && isSafeOutside;
        }
        
        /// <summary>
        /// Whether a commander regards it as safe to engage with a commander
        /// </summary>
        public bool IsSafe(ICommanderState commanderThatChecks, ICommanderState isThisCommanderSafe)
        {
            // The threat level is computed from the checker's point of view against the other
            // commander.
            var commanderThreatValue = CommanderThreatLevel.Get(commanderThatChecks, isThisCommanderSafe);
            var threatLevel = commanderThreatValue.Threat;
            var team = AdventureFacade.Teams.Get(isThisCommanderSafe.TeamId);
            // The threshold depends on who is being judged: neutral commanders use the
            // hostile-threat test relative to the checker's team, player commanders the
            // player-opponent test.
            if (team.GetIsNeutral())
            {
                var ourTeam = AdventureFacade.Teams.Get(commanderThatChecks.TeamId);
                return threatLevel.IsSafeHostileThreat(ourTeam);
            }
            else
            {
                return threatLevel.IsSafePlayerOpponent();
            }
        }
        
        /// <summary>
        /// Whether a commander regards it as safe to engage with a commander, and result in very
        /// little losses.
        /// </summary>
        public bool IsSafeAndResultInVeryLittleLosses(ICommanderState attackingCommander, ICommanderState defendingCommander)
        {
            var commanderThreatValue = CommanderThreatLevel.Get(attackingCommander, defendingCommander);
            // Unlike IsSafe, the branch here depends on the attacker's team: a neutral attacker is
            // judged by whether an autobattle at its team's AI difficulty would lose very little,
            // a player attacker by the very-safe threshold.
            if (AdventureFacade.Teams.Get(attackingCommander.TeamId).GetIsNeutral())
            {
                var team = AdventureFacade.Teams.Get(attackingCommander.TeamId);
                return commanderThreatValue.Threat.AutobattleResultInVeryLittleLosses(team.AiDifficulty);
            }
            else
            {
                return commanderThreatValue.Threat.IsVerySafePlayerOpponent();
            }
        }

        public bool IsAllowedToAssault(ICommanderState commander)
        {
            // Assault needs endgame data for the team on the blackboard with CanAssault set; with
            // no such data the answer is false.
            if (this.Blackboard.TryGetEndGameData(commander.TeamId, out var endGameData) && endGameData.CanAssault)
            {
                return true;
            }

            return false;
        }

        public bool IsValidGatherableForExploration(ICommanderState commander, IMapEntity entity, bool checkSafeInteraction = true)
        {
            // Entities already claimed by a partner of this commander are never exploration
            // targets; unclaimed entities pass this test.
            if (IsPartnerWithClaimingOwner(commander, entity))
            {
                return false;
            }

            if (!HasExplorationValue(commander, entity))
            {
                return false;
            }

            // A maximum pickup distance of int.MaxValue means no limit; otherwise straight-line
            // distance minus one must not exceed it. With a limit of 2 and the commander at (0,0),
            // an entity at (3,0) gives 3 - 1 = 2 and passes, while (4,0) gives 3 and is rejected.
            var distance = entity.GetMaxDistanceToPickUp();
            if (distance < int.MaxValue && Vector2Int.Distance(commander.Position, entity.Position) - 1 > distance)
            {
                return false;
            }
            
            // Callers can pass false to skip the threat check, for example to count targets before
            // judging danger.
            if (checkSafeInteraction && !IsSafe(commander, entity))
            {
                return false;
            }
            
            if (entity.HasComponent<IClaimableComponent>())
            {
                if (!IsAllowedToClaim(commander, entity))
                {
                    return false;
                }

                // Enemy-claimed towns, settlements and town gates are conquest targets rather than
                // gatherables, so they are excluded; other enemy-claimed claimables such as mines
                // stay valid.
                if (IsClaimedByEnemy(commander, entity))
                {
                    if (entity.Category.IsTownOrSettlement() || entity.Category == MapEntityCategory.TownWallGate)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Attempt to identify whether a region has an entity that can win us the game.
        /// </summary>
        public bool TryGetAttackableWinObjective(ICommanderState commander, IRegion<AdventureRegionData> region, out IMapEntity entity)
        {
            // entity stays null when nothing matches; the first match in the region's entity
            // enumeration order wins.
            entity = null;
            foreach(var kvp in region.Data.Entities)
            {
                // Anything not claimed by a partner, including unclaimed entities, is a candidate
                // to take; pickup-and-win and beacon entities are the win objectives.
                if (!IsPartnerWithClaimingOwner(commander, kvp.Value.Entity))
                {
                    if (kvp.Value.Entity.HasComponent<IPickupAndWinComponent>())
                    {
                        entity = kvp.Value.Entity;
                        return true;
                    }
                    if (kvp.Value.Entity.HasComponent<IBeaconComponent>())
                    {
                        entity = kvp.Value.Entity;
                        return true;
                    }
                }
            }
            return false;
        }
        
        /// <summary>
        /// Attempt to identify whether a region has an entity that we need to defend to not lose the game.
        /// </summary>
        public bool TryGetDefendableWinObjective(ICommanderState commander, IRegion<AdventureRegionData> region, out IMapEntity entity)
        {
            // Mirror of TryGetAttackableWinObjective: only win objectives already claimed by a
            // partner count, so unclaimed ones never qualify here.
            entity = null;
            foreach(var kvp in region.Data.Entities)
            {
                if (IsPartnerWithClaimingOwner(commander, kvp.Value.Entity))
                {
                    if (kvp.Value.Entity.HasComponent<IPickupAndWinComponent>())
                    {
                        entity = kvp.Value.Entity;
                        return true;
                    }
                    if (kvp.Value.Entity.HasComponent<IBeaconComponent>())
                    {
                        entity = kvp.Value.Entity;
                        return true;
                    }
                }
            }
            return false;
        }

        public bool CanMoveOrInteract(ICommanderState commander)
        {
            // Dead commanders and commanders with empty armies can never act, whatever else is
            // true.
            if (commander.InternalState == CommanderInternalState.Dead || commander.GetIsEmpty())
            {
                return false;
            }

            // Exhaustion is tracked on the blackboard, so this check needs Configure to have run.
            if (this.Blackboard.IsExhausted(commander))
            {
                return false;
            }

            // A commander stored in a building can act only if the eject command would succeed;
            // the neighbour checks below are not consulted in that case.
            if (commander.IsStoredInBuilding())
            {
                return AdventureFacade.Commands.CanEjectCommander(commander.StoredBuildingId).success;
            }

            // A reachable neighbouring tile means the commander can move, which settles the
            // question before the slower per-neighbour entity scan.
            if (AdventureFacade.Level.HasReachableNeighbour(commander))
            {
                return true;
            }

            // With no free neighbour, the commander can still act if an adjacent tile holds a
            // gatherable candidate that accepts its interaction.
            return commander.Position.GetNeighbourPoints().Any(p =>
            {
                var team = AdventureFacade.Teams.Get(commander.TeamId);
                var entity = AdventureFacade.MapEntities.GetAt(commander.TeamId, p);
                return entity != null &&
                       IsGatherableCandidate(entity, team) &&
                       entity.CanInteract(commander.Id, true);
            });
        }

        public IEnumerable<IMapEntity> GetOwnedRecruitmentEntities(ICommanderState commander)
        {
            // Yields owned towns with a recruitment pool first, then owned rally points, each
            // filtered by whether this commander can recruit there; the sequence is lazy and
            // queries the facade again on every enumeration.
            var entities = AdventureFacade.MapEntities.GetAllOwnedEntitiesWithComponent<ITownRecruitmentPoolComponent>(commander.TeamId);
            foreach (var entity in entities)
            {
                if (entity.CanRecruitFrom(commander, AdventureFacade))
                {
                    yield return entity;
                }
            }

            var rallyPoints = AdventureFacade.MapEntities.GetAllOwnedEntitiesWithComponent<IRallyPointRecruitmentPoolComponent>(commander.TeamId);
            foreach (var rallyPoint in rallyPoints)
            {
                if (rallyPoint.CanRecruitFrom(commander, AdventureFacade))
                {
                    yield return rallyPoint;
                }
            }
        }

        public bool IsTeleport(ITeamState team, IMapEntity entity)
        {
            // A teleport component without a beacon always counts as a teleport.
            if (entity.HasComponent<ITeleportComponent>() && !entity.HasComponent<IBeaconComponent>())
            {
                return true;
            }
            else if (entity.TryGetComponent(out IBeaconComponent b) && b.AllowTeleportation && IsPartnerWithClaimingOwner(team, entity))
            {
                return true;
            }
            return false;
        }

        public bool OpensGate(IMapEntity gateEntityToBeOpened, IMapEntity gateKey)
        {
            // If the target has no magic-gate component it cannot be opened by any key.
            if (gateEntityToBeOpened.TryGetComponent(out IMagicGateCommonComponent gate))
            {
                var key = gateKey.GetComponent<IMagicGateCommonComponent>();
                // The key opens the gate when the key is not itself a barrier and its colour
                // matches the gate's.
                if (!key.isBarrier && key.color == gate.color)
                {
                    return true;
                }
            }
            return false;
        }

        public bool GuaranteedToKeepCurrentlySelectedRegion(ICommanderState commander)
        {
            var command = CommanderRegion.Get(commander);
            // A missing or dirty selection can never be guaranteed.
            if (command.SelectedRegion == null || command.SelectedRegionIsDirty)
            {
                return false;
            }
            
            switch (command.SelectedReason)
            {
                // Selections made for no reason or for a retreat are never treated as locked in,
                // so they are always reconsidered.
                case SelectReason.None:
                case SelectReason.Retreat:
                    return false;
            }
            
            if (!IsCurrentlySelectedRegionValid(commander))
            {
                return false;
            }

            // Even a valid selection is given up if reachability, hunkering-down pressure or
            // region safety suggests a change.
            if (HasPotentialCircumstanceToChangeRegion(commander))
            {
                return false;
            }
            
            return true;
        }

        public bool IsCurrentlySelectedRegionValid(ICommanderState commander)
        {
            var command = CommanderRegion.Get(commander);
            
            // A missing or dirty selection is invalid before the reason is considered.
            if (command.SelectedRegion == null || command.SelectedRegionIsDirty)
            {
                return false;
            }

            switch (command.SelectedReason)
            {
                case SelectReason.Explore:
                    return IsRegionSafeAndRelevantForExploration(commander, command.SelectedRegion);
                case SelectReason.Offense:
                    return IsRegionRelevantForOffense(commander, command.SelectedRegion);
                // Recruitment is judged on the entity at the selection's high-value position
                // rather than on the region as a whole.
                case SelectReason.Recruit:
                    {
                        var entity = AdventureFacade.MapEntities.GetAt(commander.TeamId, command.HighValuePosition);
                        return ArmyRecruitment.IsEntityRelevantAndCanAffordRecruitment(commander, entity);
                    }
                case SelectReason.Defend:
                    return IsRegionRelevantForDefense(commander, command.SelectedRegion);
                case SelectReason.Mule:
                    return IsRegionRelevantForMule(commander, command.SelectedRegion);
                case SelectReason.HunkerDown:
                    return IsRegionRelevantForHunkeringDown(commander, command.SelectedRegion);
                case SelectReason.None:
                    return false;
                // Reasons without a dedicated check are always treated as still valid.
                default:
                    return true;
            }
        }

        public bool IsRegionRelevantForDefense(ICommanderState commander, IRegion<AdventureRegionData> region)
        {
            if (region == null)
            {
                return false;
            }

            // The region matters for defence if it holds a defendable town or settlement, or if
            // any enemy player's commander is inside it.
            foreach (var kvp1 in region.Data.Entities)
            {
                if (IsDefendableCandidate(commander, kvp1.Value.Entity))
                {
                    return true;
                }
            }
            
            foreach (var kvp1 in region.Data.Commanders)
            {
                if (AreEnemyPlayers(commander, kvp1.Value))
                {
                    return true;
                }
            }

            return false;
        }

        public bool IsRegionRelevantForHunkeringDown(ICommanderState commander, IRegion<AdventureRegionData> region)
        {
            // Uses towns originally owned by the team, not currently owned ones, so a lost town
            // still draws commanders back to hunker down.
            foreach (var entity in AdventureFacade.MapEntities.GetAllOriginallyOwnedEntitiesWithinCategory(commander.TeamId, MapEntityCategory.Town))
            {
                var r = Terrain.GetRegion(entity);
                if (r.Id == region.Id)
                {
                    // A town counts when no commander has chosen it for hunkering down yet, or
                    // when this commander is the one that chose it, so two commanders do not pick
                    // the same town.
                    if (!IsChosenForHunkeringDown(entity, out var chosenCommander) || chosenCommander.Id == commander.Id)
                    {
                        return true;
                    }
                }
            }
            
            // Settlements are checked only when no town in the region qualified, so towns take
            // precedence.
            foreach (var entity in AdventureFacade.MapEntities.GetAllOriginallyOwnedEntitiesWithinCategory(commander.TeamId, MapEntityCategory.Settlement))
            {
                var r = Terrain.GetRegion(entity);
                if (r.Id == region.Id)
                {
                    if (!IsChosenForHunkeringDown(entity, out var chosenCommander) || chosenCommander.Id == commander.Id)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        public bool ShouldHunkerDown(ICommanderState commander)
        {
            var team = AdventureFacade.Teams.Get(commander.TeamId);

            var commandCache = CommanderRegion.Get(commander);
            // A commander already hunkering down but not yet in its selected region keeps the
            // order, so it is not cancelled while travelling.
            if (commandCache.SelectedReason == SelectReason.HunkerDown &&
                commandCache.SelectedRegion.Id != commandCache.CurrentRegion.Id)
            {
                return true;
            }
            
            // The team-level strength comparison must call for hunkering down before any
            // individual threat is considered.
            if (!ShouldHunkerDown(team))
            {
                return false;
            }

            foreach (var enemyPlayer in AdventureFacade.Commanders.All)
            {
                if (enemyPlayer.IsAlive && !enemyPlayer.GetIsEmpty() && AreEnemyPlayers(commander, enemyPlayer) && !IsSafe(commander, enemyPlayer))
                {
                    // Only living, non-empty, enemy-player commanders that this commander cannot
                    // safely fight matter, and only if they are estimated to reach its current
                    // position within two turns; for example an estimate of 2 turns triggers
                    // hunkering down and 3 does not.
                    var distance = Terrain.EstimateNumTurnsToReach(enemyPlayer, Terrain.GetRegion(commander), commander.Position);
                    if (distance <= 2)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        public bool ShouldHunkerDown(ITeamState team)
        {
            // Army value is summed across all of the team's commanders.
            var ourArmyValue = GetTeamArmyValue(team);
            
            // Don't hunker down if we're too strong
            if (ourArmyValue > 20000)
            {
                return false;
            }
            
            var strongestEnemyPlayerArmyValue = GetStrongestEnemyPlayerArmyValue(team);
            
            // Do we really need to hunker down?
            if (strongestEnemyPlayerArmyValue < 40000)
            {
                return false;
            }

            // Well, we are a pipsqueak
            if (ourArmyValue / (float)strongestEnemyPlayerArmyValue < 0.2f)
            {
                return true;
            }

            return false;
        }

        public bool IsChosenForHunkeringDown(IMapEntity entity, out ICommanderState commander)
        {
            commander = null;
            // Scans every selected-region object on the blackboard; the first hunker-down
            // selection whose high-value position is this entity's position supplies the chosen
            // commander.
            foreach (var commandedRegion in this.Blackboard.GetObjects<SelectedRegionBlackboardObject>())
            {
                if (commandedRegion.Reason == SelectReason.HunkerDown)
                {
                    if (commandedRegion.HighValuePosition == entity.Position)
                    {
                        // The commander is resolved from the stored id, so commander stays null
                        // only when no matching selection exists.
                        commander = AdventureFacade.Commanders.Get(commandedRegion.CommanderId);
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Whether a region has a bonus item that we could conquer. We don't consider whether pathfinding is feasible.
        /// </summary>
        public bool IsRegionRelevantForOffense(ICommanderState commander, IRegion<AdventureRegionData> region)
        {
            if (region == null)
            {
                return false;
            }

            // Offense relevance needs either a conquerable enemy-held town, settlement or gate, or
            // any enemy player's commander present in the region.
            foreach (var kvp1 in region.Data.Entities)
            {
                if (IsConquerableCandidate(commander, kvp1.Value.Entity))
                {
                    return true;
                }
            }
            
            foreach (var kvp1 in region.Data.Commanders)
            {
                if (AreEnemyPlayers(commander, kvp1.Value))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Whether a region has gatherables, and it's safe to go there.
        /// </summary>
        public bool IsRegionSafeAndRelevantForExploration(ICommanderState commander, IRegion<AdventureRegionData> region)
        {
            // The cheaper relevance check runs first; the roaming-threat lookup is only made for
            // regions worth exploring.
            if (!IsRegionRelevantForExploration(commander, region))
            {
                return false;
            }
            
            var roamingThreat = RegionRoamingThreat.Get(commander, region);
            // Uses the same largest-roaming-threat rule as the region overload of IsSafe.
            if (!roamingThreat.LargestThreat.IsSafePlayerOpponent())
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Whether a region has gatherables, but not whether it's safe to go there
        /// </summary>
        public bool IsRegionRelevantForExploration(ICommanderState commander, IRegion<AdventureRegionData> region)
        {
            if (region == null)
            {
                return false;
            }
            
            bool hasGatherable = false;
            // Stops at the first valid gatherable; each check runs the full
            // IsValidGatherableForExploration chain, including the entity safety check.
            foreach (var kvp1 in region.Data.Entities)
            {
                if (IsValidGatherableForExploration(commander, kvp1.Value.Entity))
                {
                    hasGatherable = true;
                    break;
                }
            }
            
            // Check adjacent explored
            if (!hasGatherable)
            {
                // When the region has nothing itself, its terrain cluster is searched too, and the
                // break leaves both loops once any cluster region yields a gatherable.
                foreach (var cluster in Terrain.GetClusterRegions(commander, region))
                {
                    foreach (var kvp1 in cluster.Data.Entities)
                    {
                        if (IsValidGatherableForExploration(commander, kvp1.Value.Entity))
                        {
                            hasGatherable = true;
                            break;
                        }
                    }

                    if (hasGatherable)
                    {
                        break;
                    }
                }
            }

            if (!hasGatherable)
            {
                return false;
            }

            var regionExploreDecision = RegionExploreScore.Get(commander, region);
            // Even with gatherables present, a region whose explore score is Discard is not
            // relevant.
            if (regionExploreDecision.Score == AiUtilityScore.Discard)
            {
                return false;
            }

            return true;
        }
        
        public bool IsRegionRelevantForMule(ICommanderState commander, IRegion<AdventureRegionData> region)
        {
            if (region == null)
            {
                return false;
            }

            // Only commanders in the mule role can find a region relevant as mules.
            if (commander.Ai.Role.SelectedRole != AiRole.Mule)
            {
                return false;
            }
            
            var mainCommander = GetMainCommander(AdventureFacade.Teams.Get(commander.TeamId));
            if (mainCommander.IsAlive)
            {
                // The region matters to a mule only when the team's living main commander is
                // currently in it.
                if (Terrain.GetRegion(mainCommander).Id == region.Id)
                {
                    return true;
                }
            }

            return false;
        }

        public bool ShouldDefend(ICommanderState commander, IMapEntity entity)
        {
            // Defence needs the entity to be originally owned by a partner, and then either
            // currently held by a non-partner or threatened by an enemy player commander nearby.
            return IsPartnerWithOriginalOwner(commander, entity) &&
                   (IsOccupiedByEnemy(commander, entity) || EnemyIsNearby(commander, entity));
        }

        public bool IsAttackable(ICommanderState commander, IMapEntity entity)
        {
            var claimable = entity.GetComponent<IClaimableComponent>();
            // Without a claimable component the team id -1 is passed to the partnership check;
            // otherwise anything not originally owned by a partner counts as attackable.
            if (AdventureFacade.Teams.IsInPartnership(claimable?.OriginalOwnerTeamId ?? -1, commander.TeamId))
            {
                return false;
            }
            return true;
        }

        public IEnumerable<ICommanderState> GetEnemyCommanders(ICommanderState commander)
        {
            // Lazily filtered, so the commander list and the hostility checks are evaluated again
            // on each enumeration.
            return AdventureFacade.Commanders.All.Where(c => c.IsAlive 
                                                             && !c.GetIsEmpty() 
                                                             && AreEnemyPlayers(commander, c));
        }

        public bool CanGiveTroopsAway(ICommanderState commander)
        {
            // Troops can be handed over if one stack holds more than one unit or the commander has
            // at least two stacks; a single stack of size 1 returns false.
            var troops = AdventureFacade.Troops.GetForCommander(commander.Id);
            int numTroops = 0;
            foreach (var troop in troops)
            {
                if (troop.Stats.Size > 1)
                {
                    return true;
                }
                
                numTroops++;
                if (numTroops > 1)
                {
                    return true;
                }
            }
            return false;
        }

        public ICommanderState GetMainCommander(ITeamState team)
        {
            // The second argument is passed through to the facade as given; the first team
            // commander whose AI role is main commander is returned, and null when none has that
            // role.
            foreach (var commander in AdventureFacade.Commanders.GetForTeam(team.Id, true))
            {
                if (commander.Ai.Role.SelectedRole == AiRole.MainCommander)
                {
                    return commander;
                }
            }

            return null;
        }

        public (IMapEntity recruitmentEntity, float score) GetBestRecruitmentLocationInRegion(IRegion<AdventureRegionData> region, ICommanderState commander)
        {
            IMapEntity bestEntity = null;
            // The running best starts at 0 and is replaced only on a strictly greater score, so
            // entities scoring 0 or less yield (null, 0) and ties keep the earlier entity.
            float bestRecruitmentScore = 0f;

            foreach (var entity in GetOwnedRecruitmentEntities(commander))
            {
                // Owned recruitment entities are filtered to this region by looking their id up in
                // the region's entity dictionary.
                if (region.Data.Entities.ContainsKey(entity.Id))
                {
                    var recruitmentScore = CommanderRecruitmentScoreAtEntity.Get(commander, entity).RecruitmentScore;
                    if (recruitmentScore > bestRecruitmentScore)
                    {
                        bestEntity = entity;
                        bestRecruitmentScore = recruitmentScore;
                    }
                }
            }

            return (bestEntity, bestRecruitmentScore);
        }
        
        public bool IsGatherableCandidate(IMapEntity entity, ITeamState team)
        {
            // The order matters: teleports are excluded first, gate keys the team needs are then
            // included, other gate keys are excluded, and only then does the category list decide.
            if (IsTeleport(team, entity))
            {
                return false;
            }
            if (DoesTeamNeedEntityInteractedWith(entity, team))
            {
                return true;
            }
            if (entity.IsGateKey())
            {
                return false;
            }
            // Categories not listed, such as towns and settlements, are never gatherable
            // candidates.
            switch (entity.Category)
            {
                case MapEntityCategory.Resource:
                case MapEntityCategory.Artifact:
                case MapEntityCategory.Treasure:
                case MapEntityCategory.Building:
                case MapEntityCategory.Shrine:
                case MapEntityCategory.Dwelling:
                case MapEntityCategory.Mine:
                case MapEntityCategory.Experience:
                    return true;
            }
            return false;
        }

        public bool DoesTeamNeedEntityInteractedWith(IMapEntity entity, ITeamState team)
        {
            // Only gate keys can be needed this way; every other entity returns false.
            if (entity.IsGateKey())
            {
                var commanders = AdventureFacade.Commanders.GetForTeam(team.Id);
                foreach (var commander in commanders)
                {
                    var commandCache = CommanderRegion.Get(commander);
                    // A key is needed when a team commander is in transit and the transit position
                    // is the key's own position; IsInTransit is checked before
                    // TransitPosition.Value is read.
                    if (commandCache.IsInTransit)
                    {
                        if (entity.Position.Equals(commandCache.TransitPosition.Value))
                        {
                            return true;
                        }
                    }
                }

                // A key is also needed when the team has posted a wanted-door object on the
                // blackboard and this key opens that door.
                foreach (var wantedGate in this.Blackboard.GetObjects<WantDoorOpenedBlackboardObject>())
                {
                    if (team.Id == wantedGate.TeamId)
                    {
                        var gateEntityToOpen = Terrain.GetDoorEntity(wantedGate.DoorHash);

                        if (OpensGate(gateEntityToOpen, entity))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        public bool HasIntrinsicValue(IMapEntity entity, ITeamState team)
        {
            if (entity.TryGetAdventureMapEntity(out var entity2))
            {
                // Gate keys of every colour and the listed soulstone never have intrinsic value,
                // even when the team needs a key opened; otherwise the gatherable-candidate rules
                // decide.
                switch (entity2)
                {
                    case AdventureMapEntities.GateKey:
                    case AdventureMapEntities.RedGateKey:
                    case AdventureMapEntities.BlueGateKey:
                    case AdventureMapEntities.YellowGateKey:
                    case AdventureMapEntities.IvorySoulstone:
                        return false;
                }
            }
            return IsGatherableCandidate(entity, team);
        }
        
        public bool ThreatMapShowsDanger(ICommanderState commander)
        {
            // Checks danger at the commander's own position.
            return ThreatMapShowsDanger(commander, commander.Position);
        }
        
        public bool ThreatMapShowsDanger(ICommanderState commander, Vector2Int position)
        {
            // The commander's own threat value is looked up once and passed to the overload that
            // does the comparison.
            var commanderThreateValue = CommanderThreatValue.Get(commander).ThreatValue;
            return ThreatMapShowsDanger(commander, commanderThreateValue, position);
        }
        
        public bool ThreatMapShowsDanger(ICommanderState commander, IMapEntity entity)
        {
            var commanderThreateValue = CommanderThreatValue.Get(commander).ThreatValue;
            return ThreatMapShowsDanger(commander, commanderThreateValue, entity);
        }
        
        public bool ThreatMapShowsDanger(ICommanderState commander, float commanderThreatValue, Vector2Int position)
        {
            float threatValue = ThreatMapManager.GetThreatValueFor(commander.TeamId, position);
            // A zero threat-map value means no danger, and the modifier lookup is skipped.
            if (threatValue == 0)
            {
                return false;
            }
            
            // The per-commander perception modifier scales the map value before comparison; a map
            // value of 100 with a modifier of 1.5 is judged as 150 against the commander's own
            // threat value.
            float modifier = ModifyThreatPerception.Get(commander.Id).Modifier;
            threatValue *= modifier;
            var threatLevel = ThreatLevelUtility.GetThreatLevel(commanderThreatValue, threatValue);
            // Danger means the resulting threat level fails the player-opponent safety test.
            return !threatLevel.IsSafePlayerOpponent();
        }
        
        public bool ThreatMapShowsDanger(ICommanderState commander, float commanderThreatValue, IMapEntity entity)
        {
            // For interactable entities the tiles the commander would stand on matter, so danger
            // at any calculated interaction point counts; an empty point set yields false.
            if (entity.TryGetComponent<IInteractableComponent>(out var interactableComponent))
            {
                foreach (var point in interactableComponent.CalculatedInteractionPoints)
                {
                    if (ThreatMapShowsDanger(commander, commanderThreatValue, point))
                    {
                        return true;
                    }
                }
            }
            else
            {
                // Entities without an interactable component are judged at their own position.
                return ThreatMapShowsDanger(commander, commanderThreatValue, entity.Position);
            }

            return false;
        }

        public (bool answer, int interactorId) CheckScriptedCondition(AiBehaviorCondition condition)
        {
            // A condition with neither trigger set is always active, with -1 as the interactor.
            if (string.IsNullOrEmpty(condition.ActivateOnTrigger) && string.IsNullOrEmpty(condition.DeactivateOnTrigger))
            {
                return (true, -1);
            }

            var entries = _adventureState.Ai.TriggeredTriggers;
            var finalAnswer = (false, -1);

            // A fired deactivation trigger wins outright and reports the interactor that fired it;
            // if it has not fired, the condition is provisionally active.
            if (!string.IsNullOrEmpty(condition.DeactivateOnTrigger))
            {
                foreach(var trigger in entries)
                {
                    if (trigger.TriggerId.Equals(condition.DeactivateOnTrigger))
                    {
                        return (false, trigger.InteractorId);
                    }
                }
                finalAnswer = (true, -1);
            }
            
            // When an activation trigger is set, it overrides that provisional result: fired means
            // active with its interactor, not fired means inactive. With both triggers set and
            // neither fired, the result is (false, -1).
            if (!string.IsNullOrEmpty(condition.ActivateOnTrigger))
            {
                foreach(var trigger in entries)
                {
                    if (trigger.TriggerId.Equals(condition.ActivateOnTrigger))
                    {
                        return (true, trigger.InteractorId);
                    }
                }
                finalAnswer = (false, -1);
            }

            return finalAnswer;
        }

        public uint GetRecruitmentPriority(ICommanderState commander, IMapEntity entity)
        {
            var regionSelected = CommanderRegion.Get(commander);
            
            // The planned priority applies when the commander is not in recruit mode, or is
            // recruiting at exactly this entity; recruiting for a different entity means this one
            // is spontaneous.
            if (regionSelected.SelectedReason != SelectReason.Recruit || regionSelected.SelectedReason == SelectReason.Recruit && regionSelected.HighValuePosition == entity.Position)
            {
                // If we're in recruitment mode and this recruitable is where we are, make sure we recruit this first
                switch (commander.Ai.Role.SelectedRole)
                {
                    // Main commanders and mules get the main-wielder priority variants, so their
                    // recruitment is budgeted apart from other commanders'.
                    case AiRole.MainCommander:
                    case AiRole.Mule:
                        return BudgetPriority.MainWielderArmyRecruitment;
                    default:
                        return BudgetPriority.ArmyRecruitment;
                }
            }
            else
            {
                switch (commander.Ai.Role.SelectedRole)
                {
                    case AiRole.MainCommander:
                    case AiRole.Mule:
                        return BudgetPriority.MainWielderSpontaneousArmyRecruitment;
                    default:
                        return BudgetPriority.SpontaneousArmyRecruitment;
                }
            }
        }

        public bool IsBetterAtFighting(ICommanderState commander, ICommanderState commanderToCheckIsBetter)
        {
            // True when the second commander has a strictly higher fight score than the first;
            // equal scores give false.
            return AiCommanderExtensions.GetFightScore(commander) < AiCommanderExtensions.GetFightScore(commanderToCheckIsBetter);
        }

        public bool IsRegionBusy(ICommanderState commander, IRegion<AdventureRegionData> region, SelectReason selectReason)
        {
            // Only the first team selection matching both region and reason is examined; the
            // region is busy when that selection belongs to another commander.
            foreach (var other in GetSelectedRegions(AdventureFacade.Teams.Get(commander.TeamId)))
            {
                if (other.SelectedRegion.Id == region.Id && other.SelectedReason == selectReason)
                {
                    if (other.CommanderId != commander.Id)
                    {
                        return true;
                    }
                    // When the first match is this commander's own selection, the region is
                    // reported as not busy without looking at later matches.
                    return false;
                }
            }

            return false;
        }

        private bool IsAllowedToClaim(ICommanderState commander, IMapEntity entity)
        {
            // Claiming is allowed unless a partner already holds the entity, so unclaimed entities
            // can be claimed.
            return !IsPartnerWithClaimingOwner(commander, entity);
        }

        private bool IsOccupiedByEnemy(ICommanderState commander, IMapEntity entity)
        {
            var claimable = entity.GetComponent<IClaimableComponent>();
            // Occupied means originally owned by a partner but currently claimed by a team outside
            // the partnership.
            if (AdventureFacade.Teams.IsInPartnership(claimable?.OriginalOwnerTeamId ?? -1, commander.TeamId))
            {
                return !AdventureFacade.Teams.IsInPartnership(claimable?.ClaimedTeamId ?? -1, commander.TeamId);
            }
            return false;
        }
        
        private bool IsClaimedByEnemy(ICommanderState commander, IMapEntity entity)
        {
            if (entity.TryGetComponent<IClaimableComponent>(out var claimable))
            {
                // Unclaimed entities (team id -1) and entities held by the neutral team are never
                // enemy-claimed.
                if (claimable.ClaimedTeamId == -1 || claimable.ClaimedTeamId == _adventureState.NeutralTeam.Id)
                {
                    return false;
                }
                return !IsPartnerWithClaimingOwner(commander, claimable);
            }
            return false;
        }
        
        private bool EnemyIsNearby(ICommanderState commander, IMapEntity entity)
        {
            var region = Terrain.GetRegion(entity);
            // Towns and settlements look for enemy player commanders across the terrain's nearby
            // regions; other entities look only in their own region.
            if (entity.Category.IsTownOrSettlement())
            {
                var nearby = Terrain.GetNearbyRegions(entity);
                foreach (var kvp in nearby.SelectMany(n => n.Data.Commanders))
                {
                    if (AreEnemyPlayers(commander, kvp.Value))
                    {
                        return true;
                    }
                }
            }
            else
            {
                foreach (var kvp in region.Data.Commanders)
                {
                    if (AreEnemyPlayers(commander, kvp.Value))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Are there any points within this region that we can claim in a single turn.
        /// </summary>
        public bool HasQuicklyReachableEasyTarget(ICommanderState commander, IRegion<AdventureRegionData> region)
        {
            foreach (var kvp in region.Data.Entities)
            {
                var found = false;
                // Entity targets must be conquerable, safe and reachable this turn, meaning the
                // path needs zero additional rounds at the commander's current movement value.
                if (IsConquerableCandidate(commander, kvp.Value.Entity))
                {
                    found = IsSafe(commander, kvp.Value.Entity);
                    if (found)
                    {
                        var pathing = AdventureFacade.Level.PointsInPath(commander.TeamId, commander.Position, kvp.Value.Entity.Position);
                        int numRequired = AdventureFacade.Level.NumRoundsToReach(pathing, commander.TeamId, commander.Stats.Movement.GetValue());
                        if (numRequired != 0)
                        {
                            // A safe target that needs one or more further rounds is not quick, so
                            // the scan moves on.
                            found = false;
                        }
                    }
                }
                
                if (found)
                {
                    return true;
                }
            }
            
            // Enemy player commanders in the region count as easy targets when safe to fight;
            // their distance is not checked.
            foreach (var c in region.Data.Commanders)
            {
                if (AreEnemyPlayers(commander, c.Value))
                {
                    if (IsSafe(commander, c.Value))
                    {
                        return true;
                    }
                }
            }
            
            return false;
        }

        private int GetStrongestEnemyPlayerArmyValue(ITeamState team)
        {
            int possibleInvaderArmyValue = 0;
            foreach (var enemyTeam in AdventureFacade.Teams.All)
            {
                // Excludes our own team, dead teams, neutral teams and partners; with no
                // qualifying team the result is 0.
                if (enemyTeam.Id != team.Id && enemyTeam.IsAlive && !enemyTeam.GetIsNeutral() && AreEnemyTeams(team, enemyTeam))
                {
                    var enemyArmyValue = GetTeamArmyValue(enemyTeam);
                    
                    if (enemyArmyValue > possibleInvaderArmyValue)
                    {
                        possibleInvaderArmyValue = enemyArmyValue;
                    }
                }
            }

            return possibleInvaderArmyValue;
        }

        private int GetTeamArmyValue(ITeamState team)
        {
            int armyValue = 0;
            var commanders = AdventureFacade.Commanders.GetForTeam(team.Id);
            foreach (var commander in commanders)
            {
                // Sums each commander's army value from the army-value input.
                armyValue += CommanderArmyValue.Get(commander).ArmyValue;
            }

            return armyValue;
        }

        private bool HasPotentialCircumstanceToChangeRegion(ICommanderState commander)
        {
            var command = CommanderRegion.Get(commander);

            // A missing selection or one without a usable route is always a reason to reselect.
            if (command.SelectedRegion == null || !CanReachSelectedRegion(commander))
            {
                return true;
            }
            
            // Pressure to hunker down matters only when the commander is not already hunkering
            // down.
            if (command.SelectedReason != SelectReason.HunkerDown && ShouldHunkerDown(commander))
            {
                return true;
            }

            // Danger in either the region the commander stands in or the region it is heading for
            // is a reason to change.
            if (!IsSafe(commander, command.CurrentRegion))
            {
                return true;
            }

            if (!IsSafe(commander, command.SelectedRegion))
            {
                return true;
            }
            
            return false;
        }
        
        /// <summary>
        /// Does the commander have a clear path towards it's selected region and can reasonable get there given results
        /// from last pathing test.
        /// </summary>
        private bool CanReachSelectedRegion(ICommanderState commander)
        {
            var command = CommanderRegion.Get(commander);
            if (command.SelectedRegion != null)
            {
                // Reachable when the commander is already in the selected region, or when the
                // nearest-safe-region path towards the selection's high-value position contains at
                // least one point.
                return command.CurrentRegion.Id == command.SelectedRegion.Id || NearestSafeRegionPath.Get(commander, command.CurrentRegion, command.SelectedRegion, command.HighValuePosition).Path.Any();
            }

            return false;
        }
        
        private bool IsPartnerWithOriginalOwner(ICommanderState commander, IMapEntity entity)
        {
            // Entities without a claimable component have no original owner, so they are never
            // partner-owned.
            if (entity.TryGetComponent<IClaimableComponent>(out var claimable))
            {
                return IsPartnerWithOriginalOwner(commander, claimable);
            }
            return false;
        }
        
        private bool IsPartnerWithOriginalOwner(ICommanderState commander, IClaimableComponent claimable)
        {
            // Compares the original owner, not the current claimant, with the commander's team; a
            // null component passes -1 as the owner id.
            return AdventureFacade.Teams.IsInPartnership(claimable?.OriginalOwnerTeamId ?? -1, commander.TeamId);
        }
        
        private bool IsPartnerWithClaimingOwner(ICommanderState commander, IMapEntity entity)
        {
            // Entities without a claimable component are treated as not claimed by a partner.
            if (entity.TryGetComponent<IClaimableComponent>(out var claimable))
            {
                return IsPartnerWithClaimingOwner(commander, claimable);
            }
            return false;
        }
        
        private bool IsPartnerWithClaimingOwner(ITeamState team, IMapEntity entity)
        {
            if (entity.TryGetComponent<IClaimableComponent>(out var claimable))
            {
                return IsPartnerWithClaimingOwner(team, claimable);
            }
            return false;
        }
        
        private bool IsPartnerWithClaimingOwner(ICommanderState commander, IClaimableComponent claimable)
        {
            // Compares the current claimant with the commander's team; unclaimed entities pass
            // their own claimed team id, and a null component passes -1.
            return AdventureFacade.Teams.IsInPartnership(claimable?.ClaimedTeamId ?? -1, commander.TeamId);
        }
        
        private bool IsPartnerWithClaimingOwner(ITeamState team, IClaimableComponent claimable)
        {
            // Team-based variant used where no commander is at hand, such as the teleport check.
            return AdventureFacade.Teams.IsInPartnership(claimable?.ClaimedTeamId ?? -1, team.Id);
        }
    }
}
