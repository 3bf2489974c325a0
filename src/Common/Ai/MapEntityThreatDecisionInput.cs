/*
 * Caches, per acting commander, map entity and defender flag, two threat estimates: one for the
 * entity's defenders inside and one for hostile commanders standing on its interaction points.
 * Inside defense gathers stored troops, the defending commander's army, the garrison and the
 * ballistas, taken from the parent town when the entity is a wall gate. These are split into melee
 * and ranged, with ranged weighted double behind walls, and compared with the acting commander's
 * own army strength. A guarded component can replace that threat with a higher one. Walls then
 * raise the result one level and add 0.1 to its value.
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
using Zenject;

namespace SongsOfConquest.Common.Ai
{
    
    public class MapEntityThreatDecisionInput
        : AbstractDecisionInputCache<(int actingCommander, int mapEntityId, bool includeDefendingCommander), MapEntityThreatDecisionInput.Data>
    {
        [Inject]
        private AdventureDecisionInput _decisionInput;
        [Inject]
        private IThreatLevelUtility _threatLevelUtility;
        [Inject] 
        private ModifyThreatPerceptionDecisionInput _modifyThreatPerception;

        /// <summary>
        /// Weight given to ranged defenders and ranged garrison or ballistas when the entity has
        /// walls; without walls it is 1.
        /// </summary>
        private const float SiegeDefenderRangedTroopModifier = 2;

        public class Data
        {
            public Entry Outside { get; set; }
            public Entry Inside { get; set; }
            
            public Data(Entry inside, Entry outside)
            {
                Inside = inside;
                Outside = outside;
            }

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
                /// <summary>Guardians of a mapEntity that are involved (ie. Walls, Garrison)</summary>
                public IEnumerable<ICommanderState> Guardians { get; }
            }
        }

        /// <summary>
        /// Invalidation policies go straight to the cache base, which decides when cached Data is
        /// rebuilt.
        /// </summary>
        public MapEntityThreatDecisionInput(List<IInvalidationPolicy<(int actingCommander, int mapEntityId, bool includeDefendingCommander)>> keyPolicies, List<IInvalidationPolicy> policies) : base(keyPolicies, policies)
        {
        }

        /// <summary>
        /// Resolves the key's ids to the entity and the commander, then computes both entries in
        /// one pass.
        /// </summary>
        protected override Data Create((int actingCommander, int mapEntityId, bool includeDefendingCommander) key)
        {
            var entity = AdventureFacade.MapEntities.Get(key.mapEntityId);
            var actingCommander = AdventureFacade.Commanders.Get(key.actingCommander);
            
            return CalculateDefense(actingCommander, entity, key.includeDefendingCommander);
        }
        
        private Data CalculateDefense(ICommanderState actingCommander, IMapEntity entity, bool includeDefendingCommander)
        {
            // Checked on the original entity: a gate counts as walled itself, and a town counts
            // through its gate children.
            var hasWalls = HasWalls(entity);
            var isGuarded = false;
            var defense = ThreatLevelPayload.none;
            var totalArmyStrength = _threatLevelUtility.GetThreatValue(actingCommander, AdventureFacade.Troops.GetForCommander(actingCommander.Id));

            // Defenders are looked up on the parent for a wall gate, so a gate is scored with its
            // town's troops, garrison and ballistas.
            var parentEntity = entity.Category == MapEntityCategory.TownWallGate
                ? AdventureFacade.MapEntities.GetParentEntity(entity)
                : entity;

            var rangedTroops = new List<ICommonTroopState>();
            var meleeTroops = new List<ICommonTroopState>();
            
            // The ref lists are only appended to, so stored troops and the defending commander's
            // troops are pooled into the same ranged and melee lists.
            SplitTroops(AdventureFacade.MapEntities.GetStoredTroops(parentEntity).ToList(), ref rangedTroops, ref meleeTroops);
            var defendingCommander = includeDefendingCommander ? AdventureFacade.MapEntities.GetDefendingCommander(parentEntity.Id) : null;
            if (defendingCommander != null)
                SplitTroops(AdventureFacade.Troops.GetForCommander(defendingCommander.Id), ref rangedTroops, ref meleeTroops);
            
            var rangedReferences = new List<TroopReference>();
            var meleeReferences = new List<TroopReference>();

            SplitTroops(AdventureFacade.MapEntities.GetGarrison(parentEntity.Id), ref rangedReferences, ref meleeReferences);
            SplitTroops(AdventureFacade.MapEntities.GetBallistas(parentEntity.Id), ref rangedReferences, ref meleeReferences);


            // Inside defense is computed only if something defends. Otherwise it stays none and
            // unguarded, unless the guarded component below changes that.
            if (defendingCommander != null || rangedTroops.Any()
                || meleeTroops.Any() || rangedReferences.Any() || meleeReferences.Any())
            {
                // Melee strength carries the defending commander. Ranged strength is computed with
                // no commander but with the wall modifier, and the two are summed.
                var relativeDefendingStrength = _threatLevelUtility.GetThreatValue(defendingCommander, meleeTroops, meleeReferences);
                var siegeDefenderRangedTroopModifier = 1f;
                if (hasWalls)
                    siegeDefenderRangedTroopModifier = SiegeDefenderRangedTroopModifier;

                var rangedReferenceStrength = _threatLevelUtility.GetThreatValue(null, rangedTroops, rangedReferences, siegeDefenderRangedTroopModifier);
                var combinedRelativeDefendingStrength = relativeDefendingStrength + rangedReferenceStrength;
                // The acting commander's threat perception modifier scales the defense only when a
                // non-neutral team's commander defends.
                if (defendingCommander != null && !AdventureFacade.Teams.Get(defendingCommander.TeamId).GetIsNeutral())
                {
                    var modifier = _modifyThreatPerception.Get(actingCommander.Id).Modifier;
                    combinedRelativeDefendingStrength *= modifier;
                }
                defense = _threatLevelUtility.GetThreatLevel(totalArmyStrength, combinedRelativeDefendingStrength);
                isGuarded = true;
            }

            
            if (entity.TryGetComponent(out IIsGuardedComponent guardedComponent))
            {
                if (guardedComponent.HasTroops)
                {
                    var guardianTroops = guardedComponent.GetTroops();
                    var guardingThreat = AdventureFacade.Commanders.GetThreatLevel(guardianTroops, actingCommander.Id);
                    
                    // The higher of the two threat values wins. The entity is marked guarded even
                    // when the guardian threat is the lower one.
                    if (guardingThreat.threatValue > defense.threatValue)
                        defense = guardingThreat;
                    isGuarded = true;
                }
            }

            var isOutsideTown = true;
            var outsideTownGuardians = new List<ICommanderState>();
            var outsideTownDefense = ThreatLevelPayload.none;
            
            if(entity.TryGetComponent(out IInteractableComponent interactableComponent))
            {
                foreach (var point in interactableComponent.CalculatedInteractionPoints)
                {
                    // Each interaction point is checked. One free or partner-held point is enough
                    // to set the outside entry's guarded flag to false, but hostile commanders on
                    // other points are still listed and their highest threat kept.
                    var commander = AdventureFacade.Commanders.GetAtPoint(actingCommander.TeamId, point);
                    if(commander == null || AdventureFacade.Teams.IsInPartnership(commander.TeamId, actingCommander.TeamId))
                    {
                        isOutsideTown = false;
                        continue;
                    }
                    
                    var cachedThreat = _decisionInput.CommanderThreat.Get(actingCommander, commander);
                    if (cachedThreat.Threat.threatValue > outsideTownDefense.threatValue)
                        outsideTownDefense = cachedThreat.Threat;
                    
                    outsideTownGuardians.Add(commander);
                }    
            }

            // Walls raise the level by one step, with Futile staying Futile, but only when some
            // inside defense exists. For example, Fair at 0.55 becomes Risky at 0.65, and a value
            // of 0.95 clamps to 1. A level outside the listed cases throws.
            if (hasWalls && !defense.Equals(ThreatLevelPayload.none))
            {
                switch (defense.threatLevel)
                {
                    case ThreatLevel.Insignificant:
                        defense.threatLevel = ThreatLevel.Simple;
                        break;
                    case ThreatLevel.Simple:
                        defense.threatLevel = ThreatLevel.Fair;
                        break;
                    case ThreatLevel.Fair:
                        defense.threatLevel = ThreatLevel.Risky;
                        break;
                    case ThreatLevel.Risky:
                        defense.threatLevel = ThreatLevel.Worthy;
                        break;
                    case ThreatLevel.Worthy:
                        defense.threatLevel = ThreatLevel.Challenging;
                        break;
                    case ThreatLevel.Challenging:
                        defense.threatLevel = ThreatLevel.Overwhelming;
                        break;
                    case ThreatLevel.Overwhelming:
                        defense.threatLevel = ThreatLevel.Deadly;
                        break;
                    case ThreatLevel.Deadly:
                        defense.threatLevel = ThreatLevel.Futile;
                        break;
                    case ThreatLevel.Futile:
                        defense.threatLevel = ThreatLevel.Futile;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
                
                defense.threatValue = UnityEngine.Mathf.Clamp01(defense.threatValue + 0.1f); //.1f is a fixed defense bonus from walls
            }
            
            // The constructor takes Inside first. The outside entry reuses IsGuarded to mean that
            // every interaction point holds a hostile commander.
            return new Data(
                new Data.Entry(isGuarded, defense),
                new Data.Entry(isOutsideTown, outsideTownDefense, outsideTownGuardians));
        }

        /// <summary>
        /// The two troop-state overloads classify identically by GetIsRanged; only the parameter
        /// type differs.
        /// </summary>
        private void SplitTroops(List<ICommonTroopState> troops, ref List<ICommonTroopState> rangedTroops, ref List<ICommonTroopState> meleeTroops)
        {
            foreach (var stateReference in troops)
            {
                if (stateReference.GetIsRanged())
                    rangedTroops.Add(stateReference);
                else
                    meleeTroops.Add(stateReference);
            }
        }
        
        private void SplitTroops(IEnumerable<ICommonTroopState> troops, ref List<ICommonTroopState> rangedTroops, ref List<ICommonTroopState> meleeTroops)
        {
            foreach (var stateReference in troops)
            {
                if (stateReference.GetIsRanged())
                    rangedTroops.Add(stateReference);
                else
                    meleeTroops.Add(stateReference);
            }
        }
        
        /// <summary>
        /// References carry no state, so rangedness comes from the troop definition found through
        /// TroopLookup.
        /// </summary>
        private void SplitTroops(IEnumerable<TroopReference> troops, ref List<TroopReference> rangedTroops, ref List<TroopReference> meleeTroops)
        {
            foreach (var stateReference in troops)
            {
                if (_decisionInput.TroopLookup.GetDefinition(stateReference).IsRanged())
                    rangedTroops.Add(stateReference);
                else
                    meleeTroops.Add(stateReference);
            }
        }
        
        /// <summary>
        /// Only wall gates, and towns with at least one wall-gate child, count as walled; every
        /// other category returns false.
        /// </summary>
        private bool HasWalls(IMapEntity entity)
        {
            if (entity.Category == MapEntityCategory.TownWallGate)
                return true;
            
            if (entity.Category == MapEntityCategory.Town)
            {
                var childEntities = AdventureFacade.MapEntities.GetChildEntities(entity.Id);
                foreach (var childEntity in childEntities)
                {
                    if (childEntity.Category == MapEntityCategory.TownWallGate)
                        return true;
                }
            }
            
            return false;
        }
    }
}
