/*
 * Answers adventure-map questions about troops, commanders and map entities through the facade:
 * who fights for a defended place, how new troops would fit into a commander or building, troop
 * size caps, how neutral defenders react to an attacker, how much detail a team scouts at a
 * position, and the strongest army values. The defender lookups chain together:
 * GetAllBattlingTroopsForCommander asks GetDefendedEntity for a building or walled town, then
 * GetAllBattlingTroopsInEntity collects the defending commander's troops plus stored and garrison
 * troops. Inventory planning first resolves the parent's current troops and slot count, then the
 * private GetShallowTroopInventory fills existing stacks before opening new slots, using
 * GetMaxTroopSize as the stack cap. ShallowTroopInventory carries that plan back to callers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Client.Gamestate.Facade;
using SongsOfConquest.Common.Ai;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using static SongsOfConquest.Common.Extensions;
using SongsOfConquest.Common.Gamestate.Unit;
using UnityEngine;

namespace SongsOfConquest.Common.Gamestate.Facade
{
    public static class CommonAdventureFacadeExtensions
    {
        /// <summary>
        /// Gathers every troop that fights when the entity with this id is attacked. A town wall
        /// gate that is a child entity recurses to its parent, so attacking a gate yields the
        /// town's defenders. The result joins, in order, the defending commander's troops (if there
        /// is one), the entity's stored troops, and the garrison troops whose parent id is this
        /// entity; nothing is deduplicated.
        /// </summary>
        public static ITroopState[] GetAllBattlingTroopsInEntity(this ICommonAdventureFacade facade, int mapEntityId)
        {
            var defendingEntity = facade.MapEntities.Get(mapEntityId);
            if (defendingEntity.HasComponent<ITownWallGateComponent>() && defendingEntity.TryGetComponent<IIsChildComponent>(out var child))
                return facade.GetAllBattlingTroopsInEntity(child.ParentEntityId);

            var battlingTroops = new List<ITroopState>();
            
            var defendingCommander = facade.MapEntities.GetDefendingCommander(mapEntityId);
            if (defendingCommander != null) battlingTroops.AddRange(facade.Troops.GetForCommander(defendingCommander.Id));
            
            battlingTroops.AddRange(facade.GetChildTroops(mapEntityId, TroopParentType.MapEntity));
            battlingTroops.AddRange(facade.GetChildTroops(mapEntityId, TroopParentType.Garrison));

            return battlingTroops.ToArray();
        }

        /// <summary>
        /// A commander defending a building or walled town fights together with everything in that
        /// entity; otherwise only its own troops are returned.
        /// </summary>
        public static IEnumerable<ITroopState> GetAllBattlingTroopsForCommander(this ICommonAdventureFacade facade, int commanderId)
        {
            var defendedEntity = facade.GetDefendedEntity(commanderId);
            if (defendedEntity != null) return facade.GetAllBattlingTroopsInEntity(defendedEntity.Id);
            return facade.Troops.GetForCommander(commanderId);
        }
        
        /// <summary>
        /// Returns the building the commander is stored in, or else a town claimed by its team with
        /// walls above level 1 whose walled area contains its position and whose defending
        /// commander is this commander; null when none matches.
        /// </summary>
        public static IMapEntity GetDefendedEntity(this ICommonAdventureFacade facade, int commanderId)
        {
            var commander = facade.Commanders.Get(commanderId);
            if (commander.IsStoredInBuilding())
                return facade.MapEntities.Get(commander.StoredBuildingId);

            // Find the town commander is walled within (if there is one), return that.
            foreach (var entity in facade.MapEntities.GetAllWithinCategory(MapEntityCategory.Town))
            {
                if (!entity.TryGetComponent(out IWallsComponent wallsComponent))
                    continue;

                if (wallsComponent.Level <= 1)
                    continue;

                if (!entity.TryGetComponent(out IClaimableComponent claimableComponent))
                    continue;

                if (claimableComponent.ClaimedTeamId != commander.TeamId)
                    continue;

                var walls = LevelUpMapEntityWallsCommand.AllPointsWithinTownWithWalls(entity);
                if (!walls.Contains(commander.Position))
                    continue;

                // The search stops at the first matching walled town with a different defender, so
                // later towns are not checked and the method returns null.
                if (facade.MapEntities.GetDefendingCommander(entity.Id) != commander)
                    break;

                return entity;
            }

            return null;
        }

        /// <summary>
        /// Commander slots come from the Command stat and building slots from troop storage slots;
        /// any other parent type, Garrison included, throws before planning starts.
        /// </summary>
        public static ShallowTroopInventory GetShallowTroopInventory(this ICommonAdventureFacade facade, int parentId, TroopParentType parentType, params TroopReference[] troopReferences)
        {
            IEnumerable<ITroopState> currentTroops = null;
            int availableSlots = 0;
            switch (parentType)
            {
                case TroopParentType.Commander:
                    var commander = facade.Commanders.Get(parentId);
                    currentTroops = facade.Troops.GetForCommander(parentId);
                    availableSlots = commander.Stats.Command.GetValue();
                    break;
                case TroopParentType.MapEntity:
                    currentTroops = facade.MapEntities.GetStoredTroops(parentId);
                    availableSlots = facade.MapEntities.GetTroopStorageSlots(parentId);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(parentType), parentType, null);
            }

            return GetShallowTroopInventory(facade, currentTroops, availableSlots, troopReferences, parentType, parentId);
        }

        /// <summary>
        /// Scans indices from 0 up to the slot count minus one and returns the first that no
        /// current troop occupies, or -1 when all are taken. Example: 4 slots with indices 0, 1 and
        /// 3 in use gives 2.
        /// </summary>
        public static int GetFirstEmptyFormationIndex(this ICommonAdventureFacade facade, int parentId, TroopParentType parentType)
        {
            IEnumerable<ITroopState> currentTroops = null;
            int availableSlots = 0;
            switch (parentType)
            {
                case TroopParentType.Commander:
                    var commander = facade.Commanders.Get(parentId);
                    currentTroops = facade.Troops.GetForCommander(parentId);
                    availableSlots = commander.Stats.Command.GetValue();
                    break;
                case TroopParentType.MapEntity:
                    currentTroops = facade.MapEntities.GetStoredTroops(parentId);
                    availableSlots = facade.MapEntities.GetTroopStorageSlots(parentId);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(parentType), parentType, null);
            }

            for (var i = 0; i < availableSlots; i++)
            {
                if (currentTroops.All(t => t.FormationIndex != i))
                    return i;
            }

            return -1;
        }

        /// <summary>
        /// Returns -1 for a commander id that resolves to null, and the entity's owning team for
        /// both map entity and garrison parents.
        /// </summary>
        public static int GetTroopParentTeamId(this ICommonAdventureFacade facade, int parentId, TroopParentType parentType)
        {
            switch (parentType)
            {
                case TroopParentType.Commander:
                    var commander = facade.Commanders.Get(parentId);
                    return commander switch
                    {
                        null => -1,
                        _ => commander.TeamId
                    };
                case TroopParentType.MapEntity:
                case TroopParentType.Garrison:
                    return facade.MapEntities.GetOwningTeamId(parentId);
                default:
                    throw new InvalidOperationException($"Cannot get child troops to a parent of {parentType}. Code does not support it!");
            }
        }

        /// <summary>
        /// Garrison troops are found by scanning the whole troop list for the garrison parent type
        /// and id.
        /// </summary>
        public static IEnumerable<ITroopState> GetChildTroops(this ICommonAdventureFacade facade, int parentId, TroopParentType parentType)
        {
            switch (parentType)
            {
                case TroopParentType.Commander:
                    return facade.Troops.GetForCommander(parentId);
                case TroopParentType.MapEntity:
                    return facade.MapEntities.GetStoredTroops(parentId);
                case TroopParentType.Garrison:
                    return facade.Troops.All.Where(t => t.ParentId == parentId && t.ParentType == TroopParentType.Garrison);
                default:
                    throw new InvalidOperationException($"Cannot get child troops to a parent of {parentType}. Code does not support it!");
            }
        }

        /// <summary>
        /// Processes references in order, and slots opened for one reference are no longer free for
        /// the next. Example: 3 slots holding 1 troop leaves 2 free; a reference of size 25 with an
        /// existing same-type stack that has 5 room adds 5 there, then with a cap of 12 opens slots
        /// of 12 and 8, leaving 0 free and HasRoom true.
        /// </summary>
        private static ShallowTroopInventory GetShallowTroopInventory(ICommonAdventureFacade facade, IEnumerable<ITroopState> currentTroops, int availableSlots, TroopReference[] troopReferences, TroopParentType troopParentType, int troopParentId)
        {
            // Becomes negative when the parent already holds more troops than its slots; no new
            // slots are opened then, and NumAvailableSlots is clamped to 0.
            var stateRemainingSlots = availableSlots - currentTroops.Count();
            var stateTroopsWithRoom = new List<(ITroopState state, int count)>();
            var stateEmptySlotsToFill = new List<(TroopReference reference, int size)>();
            var hasRoom = true;

            for (var i = 0; i < troopReferences.Length; i++)
            {
                var currentRef = troopReferences[i];
                var existingTroops = currentTroops.Where(x => currentRef == x.Reference);
                var howMuchBeFilled = currentRef.Size;
                foreach (var existingTroop in existingTroops)
                {
                    // Only stacks with positive room left are recorded, each with the part of the
                    // remaining amount it can take.
                    var roomLeft = existingTroop.AmountOfRoomLeft();
                    if (roomLeft > 0)
                    {
                        var actualFillAmount = Math.Min(roomLeft, howMuchBeFilled);
                        howMuchBeFilled -= actualFillAmount;
                        stateTroopsWithRoom.Add((existingTroop, actualFillAmount));
                    }

                    if (howMuchBeFilled <= 0) break;
                }

                var maxTroopSize = facade.GetMaxTroopSize(currentRef, troopParentType, troopParentId);
                // A cap of 0 would open zero-sized slots that use up capacity without placing any
                // troops, so it throws instead.
                if (maxTroopSize == 0)
                {
                    throw new InvalidOperationException("MaxSize cannot be 0 of troop:" + currentRef);
                }

                while (stateRemainingSlots > 0 && howMuchBeFilled > 0)
                {
                    var actualFillAmount = Math.Min(maxTroopSize, howMuchBeFilled);
                    stateEmptySlotsToFill.Add((currentRef, actualFillAmount));
                    stateRemainingSlots -= 1;
                    howMuchBeFilled -= actualFillAmount;
                }

                // HasRoom turns false once any reference has leftover troops, but the remaining
                // references are still planned.
                hasRoom &= howMuchBeFilled <= 0;
            }

            return new ShallowTroopInventory
            {
                HasRoom = hasRoom,
                NumAvailableSlots = Math.Max(0, stateRemainingSlots),
                TroopsWithRoom = stateTroopsWithRoom,
                EmptySlotsToFill = stateEmptySlotsToFill
            };
        }

        public static int AmountOfRoomLeft(this ICommonAdventureFacade facade, TroopReference troopReference, ICommanderState commander)
        {
            return facade.AmountOfRoomLeft(troopReference, TroopParentType.Commander, commander.Id);
        }

        public static int AmountOfRoomLeft(this ICommonAdventureFacade facade, TroopReference troopReference, IMapEntity entity)
        {
            return facade.AmountOfRoomLeft(troopReference, TroopParentType.MapEntity, entity.Id);
        }

        /// <summary>
        /// Room is the max stack size for this parent minus the reference's own size, floored at 0.
        /// Example: a cap of 20 and size 15 give 5, and size 25 gives 0.
        /// </summary>
        public static int AmountOfRoomLeft(this ICommonAdventureFacade facade, TroopReference troopReference, TroopParentType parentType, int parentId)
        {
            return Mathf.Max(0, facade.GetMaxTroopSize(troopReference, parentType, parentId) - troopReference.Size);
        }

        /// <summary>
        /// Only defenders whose TeamFactionIndex is 0 can roll; the always-fight and always-join
        /// settings and a pre-battle trigger decide first without randomness. Nothing means the
        /// battle goes ahead, and a Cost is only non-empty for JoinForGold.
        /// </summary>
        public static (FightOrFlightResult, Cost) FightOrFlight(this ICommonAdventureFacade facade, ICommanderState attackingCommander, ICommanderState defendingCommander, bool preBattleTrigger = false)
        {
            if (defendingCommander.TeamFactionIndex != 0) return (FightOrFlightResult.Nothing, new Cost());
            if (defendingCommander.WillAlwaysFightTeam(attackingCommander.TeamId)) return (FightOrFlightResult.Nothing, new Cost());
            if (defendingCommander.WillAlwaysJoinTeam(attackingCommander.TeamId)) return (FightOrFlightResult.JoinForFree, new Cost());
            if (preBattleTrigger) return (FightOrFlightResult.Nothing, new Cost());

            // If map disabled FoF, it will never occur.
            var fleeingDisabled = !facade.Level.GetMap().Metadata.FightOrFlightFleeingEnabled;
            var joinDisabled = !facade.Level.GetMap().Metadata.FightOrFlightJoiningEnabled;
            if (fleeingDisabled && joinDisabled) return (FightOrFlightResult.Nothing, new Cost());

            // Get percentage of chance to do something different than fight.
            var attackingArmyValue = facade.Commanders.GetArmyValue(attackingCommander.Id);
            var defendingArmyValue = facade.Commanders.GetArmyValue(defendingCommander.Id);

            // The army value ratio drives every chance below. Example: 4000 against 1000 gives 4,
            // so the roll chance is (4 - 1.5) / 2 = 1.25, capped at 0.85, plus the attacker's
            // diplomacy bonus.
            var ratio = (float)attackingArmyValue / defendingArmyValue;
            if (ratio < 1.5f) return (FightOrFlightResult.Nothing, new Cost()); // For ratios of less similar sized armies, don't even bother rolling for FoF - they'll for sure fight.
            var randomChance = Math.Min((ratio - 1.5f) / 2.0f, 0.85f) + attackingCommander.Stats.DiplomacyBonus.GetValue();

            // Random number generator to be used deterministically for this commander based on its position.
            var mersenneTwister = new System.Random(defendingCommander.Position.x + defendingCommander.Position.y * 256 + facade.InstanceRandomSeed);

            // A seed of defender position plus instance seed makes repeat checks of the same
            // encounter give the same answer. The rolls draw from this one Random in a fixed
            // order, so reordering them changes the outcomes.
            if (mersenneTwister.NextDouble() > randomChance) return (FightOrFlightResult.Nothing, new Cost());

            // If they would flee, do a quick check to see if they'd fight (in some cases) instead.
            if (joinDisabled || facade.Troops.GetForCommander(defendingCommander.Id).Any(troop => troop.Reference.FactionIndex != attackingCommander.TeamFactionIndex))
                return (FightOrFlightResult.Flee, new Cost());

            // Get bonus for % chance to force join or be forced join-able. Somewhat based ratio + Command compared to current troop (non-duplicate)
            var numFreeCommandSlots = Math.Min((attackingCommander.Stats.Command.GetValue() - facade.Troops.GetForCommander(attackingCommander.Id).Count()) * 0.05f, 0.2f);
            // Free command slots add 0.05 each, up to 0.2, and are negative when the attacker is
            // over its Command. Example: Command 7 with 4 troops adds 0.15. Each distinct defender
            // unit type that the attacker also has counts once.
            var numSameTypeTroops = 0;
            var attackerReferences = facade.Troops.GetForCommander(attackingCommander.Id).Select(t => t.Reference).ToList();
            foreach (var troopReference in facade.Troops.GetForCommander(defendingCommander.Id).Select(t => t.Reference).Distinct())
            {
                if (attackerReferences.Contains(troopReference)) numSameTypeTroops += 1;
            }
            // Example for ratio 4: (4 - 2) / 10 = 0.2 is clamped to 0.15, then 0.15 from free
            // slots and 2 shared types times 0.04 bring it to 0.38.
            var forceJoinChance = Math.Clamp((ratio - 2) / 10.0f, 0, .15f) + numFreeCommandSlots + numSameTypeTroops * 0.04f;
            
            if (mersenneTwister.NextDouble() < forceJoinChance)
                return (FightOrFlightResult.JoinForFree, new Cost());

            // Example for ratio 4: 0.25 + 0.15 + 2 * 0.06 = 0.52. The gold price is 80% of the
            // defender's army value, truncated, so 1000 costs 800.
            var forceJoinPayChance = Math.Clamp((ratio - 1.5f) / 10.0f, 0, .5f) + numFreeCommandSlots + numSameTypeTroops * 0.06f;
            if (mersenneTwister.NextDouble() < forceJoinPayChance)
            {
                var cost = (int)(defendingArmyValue * 0.8f);
                var joinCost = new Cost();
                joinCost.Append(ResourceType.Gold, cost);
                return (FightOrFlightResult.JoinForGold, joinCost);
            }

            // When no join happens, the defender flees unless the map disabled fleeing, in which
            // case it fights.
            return fleeingDisabled ? (FightOrFlightResult.Nothing, new Cost())
                    : (FightOrFlightResult.Flee, new Cost());
        }

        /// <summary>
        /// The detail margin is the best view radius minus distance over the partnership's
        /// commanders and its owned, visible entities that have a view radius. Example: view radius
        /// 8 at distance 3 gives 5, which is Close. The name comes from the source with the highest
        /// margin, and an earlier source keeps the name on a tie.
        /// </summary>
        public static (ScoutingDetailLevel level, string name) CalculateScoutingDetailLevel(this ICommonAdventureFacade facade, Vector2Int scoutingPosition, ITeamState scoutingTeam)
        {
            const int MaxDist = 10;

            // Bottom out. Can't go any worse from here.
            var dist = 0;
            // Starting at 0 means only sources with a positive margin count, and reaching MaxDist
            // stops both loops early.
            var detailerName = (string)null;

            foreach (var commander in facade.Commanders.GetForPartnership(scoutingTeam.Id))
            {
                if (dist >= MaxDist) break;
                var commanderDist = (int)commander.Stats.ViewRadius.GetValue() - facade.Level.Distance(commander.Position, scoutingPosition);
                if (commanderDist <= dist) continue;
                dist = commanderDist;
                detailerName = facade.Commanders.GetDefinition(commander).ShortNameKey;
            }

            foreach (var entity in facade.MapEntities.GetAllOwnedEntitiesInPartnership(scoutingTeam.Id))
            {
                if (dist >= MaxDist) break;
                if (!entity.IsVisibleInGame) continue;
                int detailerViewRadius;
                // A child component's view radius takes precedence over a claimable one; entities
                // with neither are skipped.
                if (entity.TryGetComponent(out IIsChildComponent child))
                    detailerViewRadius = child.ViewRadius;
                else if (entity.TryGetComponent(out IClaimableComponent claimable))
                    detailerViewRadius = claimable.ViewRadius;
                else
                    continue;
                var siteDist = detailerViewRadius - facade.Level.Distance(entity.Position, scoutingPosition);
                if (siteDist <= dist) continue;
                dist = siteDist;
                detailerName = entity.NameKey;
            }

            // Margins 10 and up give Complete, 4 to 9 Close, 2 to 3 Far, and anything lower
            // VeryFar with no name.
            return dist switch
            {
                >= MaxDist => (ScoutingDetailLevel.Complete, detailerName),
                >= 4 => (ScoutingDetailLevel.Close, detailerName),
                >= 2 => (ScoutingDetailLevel.Far, detailerName),
                _ => (ScoutingDetailLevel.VeryFar, null)
            };
        }

        /// <summary>
        /// The stack cap is computed by the commander, or by the team owning the map entity. It
        /// falls back to the unit definition's base MaxTroopSize when no such object is found, or
        /// in the editor outside play mode. Any other parent type throws.
        /// </summary>
        public static int GetMaxTroopSize(this ICommonAdventureFacade facade, TroopReference troopReference, TroopParentType parentType, int parentId)
        {
            IBacteriaInformationCollector infoMonitor = null;
            switch (parentType)
            {
                case TroopParentType.Commander:
                    infoMonitor = facade.Commanders.Get(parentId);
                    break;
                case TroopParentType.MapEntity:
                    infoMonitor = facade.Teams.Get(facade.MapEntities.GetOwningTeamId(parentId));
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(parentType), parentType, null);
            }

            if (infoMonitor == null || (Application.isEditor && !Application.isPlaying))
            {
                return facade.Troops.GetUnitDefinition(troopReference).Stats.MaxTroopSize.GetValue();
            }

            return infoMonitor.GetCalculatedTroopSize(facade.Troops.GetUnitDefinition(troopReference), troopReference);
        }

        /// <summary>
        /// Ranks story actors by straight-line distance from the commander, optionally keeping only
        /// visible ones; returns null when none qualify.
        /// </summary>
        public static IMapEntity GetNearestStoryActor(this ICommonAdventureFacade facade, int commanderId, bool mustBeVisible)
        {
            var commanderPosition = facade.Commanders.Get(commanderId).Position;
            return facade.MapEntities.GetAllEntitiesWithComponent<IStoryActorComponent>()
                .Where(x => !mustBeVisible || x.GetComponent<IStoryActorComponent>().GetIsVisible())
                .OrderBy(x => Vector2Int.Distance(commanderPosition, x.Position))
                .FirstOrDefault();
        }

        /// <summary>
        /// Highest army value among the living commanders of the neutral teams; 0 without any.
        /// </summary>
        public static int GetStrongestNeutralArmyValue(this ICommonAdventureFacade facade)
        {
            return GetStrongestArmyValue(facade, facade.Teams.All.Where(team => team.GetIsNeutral()));
        }

        /// <summary>
        /// Highest army value among the living commanders of the player teams that are neither the
        /// given team nor its partners; 0 without any.
        /// </summary>
        public static int GetStrongestEnemyPlayerArmyValue(this ICommonAdventureFacade facade, int teamId)
        {
            // A team with no partnership is treated as having no partners.
            var partners = facade.Teams.GetPartnershipByTeamId(teamId)?.TeamsInPartnership ?? Array.Empty<int>();
            return GetStrongestArmyValue(facade, facade.Teams.All.Where(team =>
                team.IsAlive && !team.GetIsNeutral() && team.Id != teamId && !partners.Contains(team.Id)));
        }

        /// <summary>
        /// Returns 0 when no team or commander is passed, so a caller cannot tell that apart from
        /// an army value of 0.
        /// </summary>
        private static int GetStrongestArmyValue(ICommonAdventureFacade facade, IEnumerable<ITeamState> teams)
        {
            var strongest = 0;
            foreach (var team in teams)
            {
                foreach (var commander in facade.Commanders.GetForTeam(team.Id))
                {
                    strongest = Math.Max(strongest, facade.Commanders.GetArmyValue(commander.Id));
                }
            }

            return strongest;
        }
    }

    /// <summary>
    /// The plan produced by GetShallowTroopInventory: existing stacks with the amount each would
    /// take, new stacks with their sizes, the free slots left after those new stacks, and whether
    /// everything fits.
    /// </summary>
    public class ShallowTroopInventory
    {
        public bool HasRoom { get; set; }
        public int NumAvailableSlots { get; set; }
        public IList<(ITroopState troopState, int desiredSize)> TroopsWithRoom { get; set; }
        public IList<(TroopReference troopReference, int desiredSize)> EmptySlotsToFill { get; set; }
    }
}
