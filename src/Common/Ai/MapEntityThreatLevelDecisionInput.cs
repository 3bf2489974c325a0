/*
 * Builds and caches a two-part threat assessment of a map entity, keyed by acting commander, map
 * entity and a flag for counting a defending commander. Create turns the key into states and
 * passes them to CalculateDefense. CalculateDefense pools the entity's stored troops, an optional
 * defending commander, the garrison and the ballistas into one threat value, then compares it with
 * any guard troops on the entity. When the target is walled, it raises the resulting level by one
 * step. The Inside entry says whether anything defends the entity and holds the strongest of those
 * threats. The Outside entry holds the commanders standing on its interaction points and the
 * strongest threat among them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fennelia.Utilities;
using SongsOfConquest.Common.Ai.Adventure;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Unit;
using UnityEngine;
using Zenject;
namespace SongsOfConquest.Common.Ai
{
    /// <summary>
    /// Calculates defenses for the given map entity.
    /// </summary>
    public class MapEntityThreatLevelDecisionInput : AbstractDecisionInputCache<ValueTuple<int, int, bool>, MapEntityThreatLevelDecisionInput.Data >
    {
        /// <summary>
        /// Result for one key: Inside describes defenders held by the entity itself, and Outside
        /// describes hostile commanders occupying its interaction points.
        /// </summary>
        public class Data
        { 
        public Entry Outside { get; set; }
        public Entry Inside { get; set; }

        public Data(Entry inside, Entry outside)
        {
            Inside = inside;
            Outside = outside;
        }

          /// <summary>
          /// Holds a flag, the strongest threat found and the commanders behind it. Guardians is
          /// never null, because a null argument becomes an empty sequence.
          /// </summary>
          public class Entry
          {
              public Entry(bool isGuarded, ThreatLevelPayload threat, IEnumerable<ICommanderState> guardians = null)
              {
                  IsGuarded = isGuarded;
                  Threat = threat;
                  Guardians = guardians ?? Enumerable.Empty<ICommanderState>();
              }
              
              public bool IsGuarded { get; }
              public ThreatLevelPayload Threat { get; }
              public IEnumerable<ICommanderState> Guardians { get; }
          }
        }

        [Inject]
        private AdventureDecisionInput _decisionInput;
        [Inject]
        private IThreatLevelUtility _threatLevelUtility;
        [Inject]
        private ModifyThreatPerceptionDecisionInput _modifyThreatPerception;

        /// <summary>
        /// Passed as troopModifier to the second threat call when the target has walls, so with
        /// walls those troops count double instead of once.
        /// </summary>
        private const float SiegeDefenderRangedTroopModifier = 2f;

        public MapEntityThreatLevelDecisionInput(
            List<IInvalidationPolicy<ValueTuple<int, int, bool>>> keyPolicies,
            List<IInvalidationPolicy> policies) : base(keyPolicies, policies) { }

        /// <summary>
        /// Item1 is looked up as a commander id and Item2 as a map entity id. Item3 decides whether
        /// the entity's defending commander is counted at all.
        /// </summary>
        protected override Data Create(ValueTuple<int, int, bool> key)
        {
            var entity = AdventureFacade.MapEntities.Get(key.Item2);
            var actingCommander = AdventureFacade.Commanders.Get(key.Item1);
            return CalculateDefense(actingCommander, entity, key.Item3);
        }

        private Data CalculateDefense(
            ICommanderState actingCommander,
            IMapEntity entity,
            bool includeDefendingCommander)
        {
            
            // Walls are read from the entity that was asked about, either a gate itself or a town
            // owning a gate, before a gate is swapped for its parent below.
            var hasWalls = HasWalls(entity);
            var isGuarded = false;
            var highestThreat = ThreatLevelPayload.none;
            // Strength of the acting commander, used as the baseline that GetThreatLevel weighs
            // the defenders' value against.
            var threat = _decisionInput.CommanderThreatValue.Get(actingCommander).ThreatValue;
            // When a wall gate is evaluated, troops, garrison and defender are read from its
            // parent entity, so a gate is scored with the defences of the entity it belongs to.
            var relevantEntity = entity.Category == MapEntityCategory.TownWallGate
                ? AdventureFacade.MapEntities.GetParentEntity(entity)
                : entity;
            var meleeTroops = new List<ICommonTroopState>();
            var rangedTroops = new List<ICommonTroopState>();
            // SplitTroops takes the ranged list first, so with this argument order meleeTroops
            // collects the ranged troops and rangedTroops the non-ranged ones. The same holds for
            // garrisonMelee and garrisonRanged, and the threat calls below are paired accordingly.
            SplitTroops(AdventureFacade.MapEntities.GetStoredTroops(relevantEntity).ToList(), ref meleeTroops, ref rangedTroops);
            var defendingCommander =
                includeDefendingCommander ? AdventureFacade.MapEntities.GetDefendingCommander(relevantEntity.Id) : null;
            if (defendingCommander != null)
            {
                SplitTroops(AdventureFacade.Troops.GetForCommander(defendingCommander.Id), ref meleeTroops, ref rangedTroops);
            }

            var garrisonMelee = new List<TroopReference>();
            var garrisonRanged = new List<TroopReference>();
            // Garrison entries and ballistas are troop references, classified through their
            // definitions, and both land in the same pair of garrison lists.
            SplitTroops(AdventureFacade.MapEntities.GetGarrison(relevantEntity.Id), ref garrisonMelee, ref garrisonRanged);
            SplitTroops(AdventureFacade.MapEntities.GetBallistas(relevantEntity.Id), ref garrisonMelee, ref garrisonRanged);
            
            // Any defender at all marks the entity guarded, even a defending commander whose troop
            // lists are empty.
            if (
                defendingCommander != null               || 
                meleeTroops.Any()                        || 
                rangedTroops.Any()                       ||
                garrisonMelee.Any()                      ||
                garrisonRanged.Any())
            {
                // The first call combines the defending commander with the non-ranged troops and
                // garrison. The second scores the ranged troops and garrison without a commander,
                // scaled by rangedModifier.
                var meleeThreatValue = _threatLevelUtility.GetThreatValue(
                    defendingCommander, 
                    rangedTroops,
                    garrisonRanged);
                var rangedModifier = 1f;
                if (hasWalls)
                {
                    rangedModifier = SiegeDefenderRangedTroopModifier;
                }
                var rangedThreatValue = _threatLevelUtility.GetThreatValue(
                    null, 
                    meleeTroops,
                    garrisonMelee,
                    troopModifier: rangedModifier);
                var threatValue = meleeThreatValue + rangedThreatValue;
                // The perception modifier applies only to a defender from a non-neutral team.
                // Neutral defenders and commander-less defences keep their raw value.
                if (defendingCommander != null && !AdventureFacade.Teams.Get(defendingCommander.TeamId).GetIsNeutral())
                {
                    var threatMod = _modifyThreatPerception.Get(actingCommander.Id).Modifier;
                    threatValue *= threatMod;
                }
                highestThreat = _threatLevelUtility.GetThreatLevel(threat, threatValue);
                isGuarded = true;
            }

            // Guard troops on the entity are scored separately, and the larger threatValue wins.
            // For example, defenders at 0.4 and guards at 0.6 leave the guards' payload as
            // highestThreat.
            if (entity.TryGetComponent<IIsGuardedComponent>(out var guarded) && guarded.HasTroops)
            {
                var threatPayload = AdventureFacade.Commanders.GetThreatLevel(guarded.GetTroops(), actingCommander.Id);
                if (threatPayload.threatValue > highestThreat.threatValue)
                {
                    highestThreat = threatPayload;
                }
                isGuarded = true;
            }

            var canInteract = true;
            var guardians = new List<ICommanderState>();
            var guardianThreat = ThreatLevelPayload.none;
            // canInteract starts true and is cleared by any interaction point that is empty or
            // held by a partner team. Hostile occupants are collected as guardians, and the
            // largest of their threats is kept.
            if (entity.TryGetComponent<IInteractableComponent>(out var interactable))
            {
                foreach (var interactionPoint in interactable.CalculatedInteractionPoints)
                {
                    var commander = AdventureFacade.Commanders.GetAtPoint(actingCommander.TeamId,interactionPoint);
                    if (commander == null || AdventureFacade.Teams.IsInPartnership(commander.TeamId, actingCommander.TeamId))
                    {
                        canInteract = false;
                    }
                    else
                    {
                        
                        var potentialGuardianThreat = _decisionInput.CommanderThreatLevel.Get(actingCommander, commander).Threat;
                        if (potentialGuardianThreat.threatValue > guardianThreat.threatValue)
                        {
                            guardianThreat = potentialGuardianThreat;
                        }
                        guardians.Add(commander);
                    }
                }
            }

            // A walled target with some threat steps up one level and gains 0.1 in value, clamped
            // to 1. For example, Fair at 0.45 becomes Risky at 0.55, and Deadly at 0.95 becomes
            // Futile at 1. Futile stays Futile, and any other enum value throws.
            if (hasWalls && !highestThreat.Equals(ThreatLevelPayload.none))
            {
                highestThreat.threatLevel = highestThreat.threatLevel switch
                {
                    ThreatLevel.Insignificant => ThreatLevel.Simple,
                    ThreatLevel.Simple => ThreatLevel.Fair,
                    ThreatLevel.Fair => ThreatLevel.Risky,
                    ThreatLevel.Risky => ThreatLevel.Worthy,
                    ThreatLevel.Worthy => ThreatLevel.Challenging,
                    ThreatLevel.Challenging => ThreatLevel.Overwhelming,
                    ThreatLevel.Overwhelming => ThreatLevel.Deadly,
                    ThreatLevel.Deadly => ThreatLevel.Futile,
                    ThreatLevel.Futile => ThreatLevel.Futile,
                    _ => throw new ArgumentOutOfRangeException()
                };

                highestThreat.threatValue = Mathf.Clamp01(highestThreat.threatValue + 0.1f);
            }
            
            // Data takes the inside entry first: the guarded flag and highest threat form Inside,
            // while canInteract, the guardian threat and the guardians form Outside.
            return new Data(
                new Data.Entry(isGuarded, highestThreat),
                new Data.Entry(canInteract, guardianThreat,  guardians)
                );
        }


        /// <summary>
        /// Appends each troop to the first list when ranged and to the second otherwise. Existing
        /// contents are kept, so repeated calls accumulate into the same lists.
        /// </summary>
        private void SplitTroops(List<ICommonTroopState> troops, ref List<ICommonTroopState> rangedTroops, ref List<ICommonTroopState> meleeTroops)
        {
            foreach (var troop in troops)
            {
                if (troop.GetIsRanged())
                {
                    rangedTroops.Add(troop);
                }
                else
                {
                    meleeTroops.Add(troop);
                }
            }
        }
        
        private void SplitTroops(IEnumerable<ICommonTroopState> troops, ref List<ICommonTroopState> rangedTroops, ref List<ICommonTroopState> meleeTroops)
        {
            foreach (var troop in troops)
            {
                if (troop.GetIsRanged())
                {
                    rangedTroops.Add(troop);
                }
                else
                {
                    meleeTroops.Add(troop);
                }
            }
        }
        
        /// <summary>
        /// Same split for troop references, with rangedness taken from the definition found in the
        /// shared troop lookup.
        /// </summary>
        private void SplitTroops(IEnumerable<TroopReference> troops, ref List<TroopReference> rangedTroops, ref List<TroopReference> meleeTroops)
        {
            foreach (var troop in troops)
            {
                if (_decisionInput.TroopLookup.GetDefinition(troop).IsRanged())
                {
                    rangedTroops.Add(troop);
                }
                else
                {
                    meleeTroops.Add(troop);
                }
            }
        }

        /// <summary>
        /// Returns true for a gate itself, or for a town with at least one gate among its child
        /// entities. Any other category counts as unwalled.
        /// </summary>
        private bool HasWalls(IMapEntity entity)
        {
            if (entity.Category == MapEntityCategory.TownWallGate)
            {
                return true;
            }

            if (entity.Category == MapEntityCategory.Town)
            {
                var entities = AdventureFacade.MapEntities.GetChildEntities(entity.Id);
                foreach (var childEntity in entities)
                {
                    if (childEntity.Category == MapEntityCategory.TownWallGate)
                    {
                        return true;
                    }
                }
            }

            return false;
        }
    }
}
