/*
 * Applies and reverts one stat bonus on a game object. BacteriaModifier holds a
 * BacteriaModifierData plus the id and type name of the owner it was created for. Apply or Remove
 * picks a handler by the runtime type of the owner passed in. Each handler branches on
 * ApplicationType, adding an integer to a stat's ValueModifier or a fraction to its
 * PercentModifier, and on the modifier Type to pick the stat. Remove runs the same handlers with
 * the negated amount, so it reverses an earlier Apply on that owner, and commanders and teams are
 * also told of every apply and remove through their Collect calls.
 */
using System;
using System.Collections.Generic;
using Fennelia.Utilities;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Gamestate;
using UnityEngine;

namespace SongsOfConquest.Common.Bacterias
{
    /// <summary>
    /// Serializable so the data and owner references are stored with whatever holds this modifier;
    /// every data getter below forwards to _modifierData on each read, with no cached copy.
    /// </summary>
    [Serializable]
    public class BacteriaModifier : IBacteriaModifier
    {
        /// <summary>
        /// Holds the configured propagation, type, amount, application type and filters;
        /// BacteriaModifierData is a struct, so this field owns its own copy of those values.
        /// </summary>
        [SerializeField] BacteriaModifierData _modifierData;
        public BacteriaPropagation Propagation => _modifierData.Propagation;
        public BacteriaModifierType Type       => _modifierData.Type;
        public int AmountToAdd                 => _modifierData.AmountToAdd;
        /// <summary>
        /// Comes from the data's getter, which reports Value for percentage-based types whatever
        /// was stored, so the Modify methods below never see Percentage for those types.
        /// </summary>
        public BacteriaModifierApplicationType ApplicationType => _modifierData.ApplicationType;

        /// <summary>
        /// All three ids start at -1 and are overwritten by Setup in both constructors, so -1 only
        /// remains on an instance not built through them.
        /// </summary>
        [SerializeField] int _uniqueId                    = -1;
        [SerializeField] int _bacteriaReferenceId         = -1;
        [SerializeField] int _bacteriaReferenceOwnerId    = -1;
        /// <summary>
        /// Holds the assembly-qualified name so BacteriaReferenceOwnerType can resolve the owner's
        /// concrete type again from a string after serialization.
        /// </summary>
        [SerializeField] string _bacteriaReferenceOwnerClassName;

        public int UniqueId => _uniqueId;
        public int BacteriaReferenceId => _bacteriaReferenceId;
        public int BacteriaReferenceOwnerId => _bacteriaReferenceOwnerId;
        /// <summary>
        /// Resolved by name on every read, not cached; Type.GetType returns null when the named
        /// type cannot be loaded.
        /// </summary>
        public System.Type BacteriaReferenceOwnerType => System.Type.GetType(_bacteriaReferenceOwnerClassName);

        /// <summary>
        /// Filters and their evaluation mode are passed through from the data unchanged; nothing in
        /// this class evaluates them.
        /// </summary>
        public IReadOnlyList<BacteriaPropagationFilter> Filters => _modifierData.Filters;
        public bool HasFilters => _modifierData.HasFilters;
        public BacteriaPropagationFilterEvaluation FilterEvaluation => _modifierData.FilterEvaluation;

        /// <summary>
        /// Wraps existing data as given; since the data is a struct, later changes to the caller's
        /// variable do not reach this modifier.
        /// </summary>
        public BacteriaModifier(int uniqueId, BacteriaModifierData modifierData, int bacteriaRefId, IBacteriaOwner owner)
        {
            Setup(uniqueId, modifierData, bacteriaRefId, owner);
        }

        /// <summary>
        /// Builds the data from loose values; a null filters array becomes an empty filter list
        /// inside the data constructor, and evaluation defaults to AND.
        /// </summary>
        public BacteriaModifier(int uniqueId,
                                BacteriaPropagation propagation, BacteriaModifierType type,
                                int amount,
                                BacteriaModifierApplicationType applicationType,
                                int bacteriaRefId, IBacteriaOwner owner,
                                BacteriaPropagationFilter[] filters = null,
                                BacteriaPropagationFilterEvaluation filterEvaluation = BacteriaPropagationFilterEvaluation.AND)
        {
            var modifierData = new BacteriaModifierData(propagation, type, amount, applicationType, filters, filterEvaluation);
            Setup(uniqueId, modifierData, bacteriaRefId, owner);
        }

        /// <summary>
        /// Shared by both constructors. owner is dereferenced for Id and GetType, so it must not be
        /// null, and only its id and type name are kept, not the owner itself, so Apply and Remove
        /// act on whatever owner is passed in.
        /// </summary>
        private void Setup(int uniqueId, BacteriaModifierData modifierData, int bacteriaRefId, IBacteriaOwner owner)
        {
            _modifierData       = modifierData;
            _bacteriaReferenceId = bacteriaRefId;
            _uniqueId            = uniqueId;

            _bacteriaReferenceOwnerId = owner.Id;
            // AssemblyQualifiedName includes the assembly name, which lets Type.GetType find the
            // type even when it lives outside the calling assembly.
            _bacteriaReferenceOwnerClassName = owner.GetType().AssemblyQualifiedName;
        }

        /// <summary>
        /// Adds AmountToAdd to the owner's stat chosen by Type. A zero amount returns false before
        /// the owner is inspected, so no Collect call happens for commanders or teams either.
        /// </summary>
        public bool Apply(IBacteriaOwner owner)
        {
            if (_modifierData.AmountToAdd == 0)
                return false;

            // Cases are tried top to bottom and the first matching interface wins, so an owner
            // that also implements a later interface is handled by the earlier case; reordering
            // these cases changes which handler runs.
            switch (owner)
            {
                case IBattleTroopState battleTroop: return ModifyBattleTroop(battleTroop, _modifierData.AmountToAdd);
                // The single | evaluates both sides, so CollectApplyInformation runs even when
                // ModifyCommander changed nothing, and the result is true if either side returned
                // true. If ModifyCommander throws for an unsupported application type, the collect
                // call is never reached.
                case ICommanderState commander: return ModifyCommander(commander, _modifierData.AmountToAdd) | commander.CollectApplyInformation(this);
                case ITeamState team: return ModifyTeam(team, _modifierData.AmountToAdd) | team.CollectApplyInformation(this);
                // Plain troops pass their Stats and ranged flag straight to ModifyTroopStats, the
                // same path battle troops take.
                case ITroopState troopState: return ModifyTroopStats(troopState.Stats, _modifierData.AmountToAdd, troopState.GetIsRanged());
                // Map entities are checked last, after the troop, commander and team cases.
                case IMapEntityState mapEntityState: return ModifyMapEntity(mapEntityState, _modifierData.AmountToAdd);
            }

            // Owners matching none of the cases, including a null owner, which no type pattern
            // matches, are left untouched.
            return false;
        }

        /// <summary>
        /// Mirror of Apply with the sign flipped: an amount of 5 becomes -5 and runs through the
        /// same handlers, so a percentage modifier of 5 subtracts 0.05 from PercentModifier.
        /// Undoing relies on Type, ApplicationType and AmountToAdd being the same as when Apply
        /// ran.
        /// </summary>
        public bool Remove(IBacteriaOwner owner)
        {
            var amountToRemove = _modifierData.AmountToAdd * -1;

            if (amountToRemove == 0)
                return false;

            switch (owner)
            {
                case IBattleTroopState battleTroop: return ModifyBattleTroop(battleTroop, amountToRemove);
                // CollectRemoveInformation is likewise called alongside the stat change, whatever
                // ModifyCommander returned.
                case ICommanderState commander: return ModifyCommander(commander, amountToRemove) | commander.CollectRemoveInformation(this);
                case ITeamState team: return ModifyTeam(team, amountToRemove) | team.CollectRemoveInformation(this);
                case ITroopState troopState: return ModifyTroopStats(troopState.Stats, amountToRemove, troopState.GetIsRanged());
                case IMapEntityState mapEntityState: return ModifyMapEntity(mapEntityState, amountToRemove);
            }

            return false;
        }

        /// <summary>
        /// Battle troops reuse the troop stat logic with their own Stats and ranged flag.
        /// </summary>
        private bool ModifyBattleTroop(IBattleTroopState battleTroop, int amountToAdd)
        {
            return ModifyTroopStats(battleTroop.Stats, amountToAdd, battleTroop.GetIsRanged());
        }

        /// <summary>
        /// Team-level stats: Value adds the integer amount, Percentage adds amount/100. A Type
        /// outside the six team types returns false, and an application type other than Value or
        /// Percentage throws.
        /// </summary>
        private bool ModifyTeam(ITeamState teamState, int amountToAdd)
        {
            // ApplicationType comes from the data getter, so a percentage-based Type arrives here
            // as Value.
            switch (_modifierData.ApplicationType)
            {
                case BacteriaModifierApplicationType.Value:
                {
                    // Type is matched only within this branch; any type not listed breaks out to
                    // the final false.
                    switch (Type)
                    {
                        case BacteriaModifierType.TeamSmallDwellingIncrease:
                            teamState.Stats.SmallDwellingIncrease.ValueModifier += amountToAdd;
                            return true;
                        case BacteriaModifierType.TeamMediumDwellingIncrease:
                            teamState.Stats.MediumDwellingIncrease.ValueModifier += amountToAdd;
                            return true;
                        case BacteriaModifierType.TeamLargeDwellingIncrease:
                            teamState.Stats.LargeDwellingIncrease.ValueModifier += amountToAdd;
                            return true;
                        case BacteriaModifierType.TeamAllDwellingIncrease:
                            teamState.Stats.AllDwellingIncrease.ValueModifier += amountToAdd;
                            return true;
                        case BacteriaModifierType.TeamCommanderPopulationCap:
                        {
                            teamState.Stats.CommanderPopulationCap.ValueModifier += amountToAdd;
                            return true;
                        }
                        case BacteriaModifierType.TeamBuildingConstructionsPerBase:
                            teamState.Stats.BuildingConstructionsPerBase.ValueModifier += amountToAdd;
                            return true;
                    }
                }
                    // Reached only when Type matched no team case; falls through to the return
                    // false below.
                    break;
                case BacteriaModifierApplicationType.Percentage:
                {
                    // Converts whole percent to a fraction: 25 becomes 0.25f added to
                    // PercentModifier, and the -25 of a removal subtracts it again.
                    var newAmount = (float)amountToAdd * 0.01f;

                    switch (Type)
                    {
                        case BacteriaModifierType.TeamSmallDwellingIncrease:
                            teamState.Stats.SmallDwellingIncrease.PercentModifier += newAmount;
                            return true;
                        case BacteriaModifierType.TeamMediumDwellingIncrease:
                            teamState.Stats.MediumDwellingIncrease.PercentModifier += newAmount;
                            return true;
                        case BacteriaModifierType.TeamLargeDwellingIncrease:
                            teamState.Stats.LargeDwellingIncrease.PercentModifier += newAmount;
                            return true;
                        case BacteriaModifierType.TeamAllDwellingIncrease:
                            teamState.Stats.AllDwellingIncrease.PercentModifier += newAmount;
                            return true;
                        case BacteriaModifierType.TeamCommanderPopulationCap:
                        {
                            teamState.Stats.CommanderPopulationCap.PercentModifier += newAmount;
                            return true;
                        }
                        case BacteriaModifierType.TeamBuildingConstructionsPerBase:
                            teamState.Stats.BuildingConstructionsPerBase.PercentModifier += newAmount;
                            return true;
                    }
                }
                    break;
                default:
                    // Any application type besides Value and Percentage throws; since Apply
                    // evaluates ModifyTeam before CollectApplyInformation, the collect call is
                    // skipped in that case.
                    throw new NotImplementedException($"BacteriaModifierApplicationType {_modifierData.ApplicationType} not supported");
            }

            return false;
        }

        /// <summary>
        /// Commander stats follow the same Value and Percentage split as teams; non-commander types
        /// fall through to false.
        /// </summary>
        private bool ModifyCommander(ICommanderState commanderState, int amountToAdd)
        {
            switch (_modifierData.ApplicationType)
            {
                case BacteriaModifierApplicationType.Value:
                {
                    // Each case adds the raw integer to the stat's ValueModifier, except the
                    // diplomacy case below.
                    switch (Type)
                    {
                        case BacteriaModifierType.CommanderOffense:
                        {
                            commanderState.Stats.Offense.ValueModifier += amountToAdd;
                            return true;
                        }
                        case BacteriaModifierType.CommanderDefense:
                        {
                            commanderState.Stats.Defense.ValueModifier += amountToAdd;
                            return true;
                        }
                        case BacteriaModifierType.CommanderMovement:
                        {
                            commanderState.Stats.Movement.ValueModifier += amountToAdd;
                            return true;
                        }
                        case BacteriaModifierType.CommanderCommand:
                        {
                            commanderState.Stats.Command.ValueModifier += amountToAdd;
                            return true;
                        }
                        case BacteriaModifierType.CommanderViewRadius:
                        {
                            commanderState.Stats.ViewRadius.ValueModifier += amountToAdd;
                            return true;
                        }
                        case BacteriaModifierType.CommanderEssenceArcana:
                        {
                            commanderState.Stats.Essences.Arcana.ValueModifier += amountToAdd;
                            return true;
                        }
                        case BacteriaModifierType.CommanderEssenceChaos:
                        {
                            commanderState.Stats.Essences.Chaos.ValueModifier += amountToAdd;
                            return true;
                        }
                        case BacteriaModifierType.CommanderEssenceCreation:
                        {
                            commanderState.Stats.Essences.Creation.ValueModifier += amountToAdd;
                            return true;
                        }
                        case BacteriaModifierType.CommanderEssenceDestruction:
                        {
                            commanderState.Stats.Essences.Destruction.ValueModifier += amountToAdd;
                            return true;
                        }
                        case BacteriaModifierType.CommanderEssenceOrder:
                        {
                            commanderState.Stats.Essences.Order.ValueModifier += amountToAdd;
                            return true;
                        }
                        case BacteriaModifierType.CommanderSpellDamagePower:
                        {
                            commanderState.Stats.SpellDamagePowerPercent.ValueModifier += amountToAdd;
                            return true;
                        }
                        case BacteriaModifierType.CommanderPillageBonus:
                        {
                            commanderState.Stats.PillageBonusPercent.ValueModifier += amountToAdd;
                            return true;
                        }
                        case BacteriaModifierType.CommanderXPMultiplier:
                        {
                            commanderState.Stats.XpMultiplier.ValueModifier += amountToAdd;
                            return true;
                        }
                        case BacteriaModifierType.CommanderEssenceLeech:
                        {
                            commanderState.Stats.EssenceLeech.ValueModifier += amountToAdd;
                            return true;
                        }
                        case BacteriaModifierType.CommanderDiplomacyBonus:
                        {
                            // The only Value case scaled by 100: an amount of 10 adds 0.1 to
                            // ValueModifier, so this value modifier holds a fraction even in the
                            // Value branch.
                            commanderState.Stats.DiplomacyBonus.ValueModifier += amountToAdd / 100f;
                            return true;
                        }
                        case BacteriaModifierType.CommanderTutorPercent:
                            commanderState.Stats.TutorPercent.ValueModifier += amountToAdd;
                            return true;
                    }
                }
                    break;
                case BacteriaModifierApplicationType.Percentage:
                {
                    // Same whole-percent-to-fraction conversion as for teams; for
                    // CommanderDiplomacyBonus this yields the same 0.1 for 10 as the Value branch,
                    // but on PercentModifier.
                    var newAmount = (float)amountToAdd * 0.01f;

                    switch (Type)
                    {
                        case BacteriaModifierType.CommanderOffense:
                        {
                            commanderState.Stats.Offense.PercentModifier += newAmount;
                            return true;
                        }
                        case BacteriaModifierType.CommanderDefense:
                        {
                            commanderState.Stats.Defense.PercentModifier += newAmount;
                            return true;
                        }
                        case BacteriaModifierType.CommanderMovement:
                        {
                            commanderState.Stats.Movement.PercentModifier += newAmount;
                            return true;
                        }
                        case BacteriaModifierType.CommanderCommand:
                        {
                            commanderState.Stats.Command.PercentModifier += newAmount;
                            return true;
                        }
                        case BacteriaModifierType.CommanderViewRadius:
                        {
                            commanderState.Stats.ViewRadius.PercentModifier += newAmount;
                            return true;
                        }
                        case BacteriaModifierType.CommanderEssenceArcana:
                        {
                            commanderState.Stats.Essences.Arcana.PercentModifier += newAmount;
                            return true;
                        }
                        case BacteriaModifierType.CommanderEssenceChaos:
                        {
                            commanderState.Stats.Essences.Chaos.PercentModifier += newAmount;
                            return true;
                        }
                        case BacteriaModifierType.CommanderEssenceCreation:
                        {
                            commanderState.Stats.Essences.Creation.PercentModifier += newAmount;
                            return true;
                        }
                        case BacteriaModifierType.CommanderEssenceDestruction:
                        {
                            commanderState.Stats.Essences.Destruction.PercentModifier += newAmount;
                            return true;
                        }
                        case BacteriaModifierType.CommanderEssenceOrder:
                        {
                            commanderState.Stats.Essences.Order.PercentModifier += newAmount;
                            return true;
                        }
                        case BacteriaModifierType.CommanderSpellDamagePower:
                        {
                            commanderState.Stats.SpellDamagePowerPercent.PercentModifier += newAmount;
                            return true;
                        }
                        case BacteriaModifierType.CommanderPillageBonus:
                        {
                            commanderState.Stats.PillageBonusPercent.PercentModifier += newAmount;
                            return true;
                        }
                        case BacteriaModifierType.CommanderXPMultiplier:
                        {
                            commanderState.Stats.XpMultiplier.PercentModifier += newAmount;
                            return true;
                        }
                        case BacteriaModifierType.CommanderEssenceLeech:
                        {
                            commanderState.Stats.EssenceLeech.PercentModifier += newAmount;
                            return true;
                        }
                        case BacteriaModifierType.CommanderDiplomacyBonus:
                        {
                            commanderState.Stats.DiplomacyBonus.PercentModifier += newAmount;
                            return true;
                        }
                        case BacteriaModifierType.CommanderTutorPercent:
                            commanderState.Stats.TutorPercent.PercentModifier += newAmount;
                            return true;
                    }
                }
                    break;
                default:
                    // Unsupported application types throw here too, before CollectApplyInformation
                    // or CollectRemoveInformation can run.
                    throw new NotImplementedException($"BacteriaModifierApplicationType {_modifierData.ApplicationType} not supported");
            }

            return false;
        }

        /// <summary>
        /// Only MapEntityMaxHealth is handled, and only on entities that carry
        /// HealthComponentOverridableData; any other type or a missing component leaves didModify
        /// false. Unlike the other handlers, an unknown application type returns false instead of
        /// throwing.
        /// </summary>
        private bool ModifyMapEntity(IMapEntityState mapEntityState, int amountToAdd)
        {
            var didModify = false;
            
            switch (_modifierData.ApplicationType)
            {
                // Adds the integer amount to max health's value modifier.
                case BacteriaModifierApplicationType.Value:
                {
                    if (Type == BacteriaModifierType.MapEntityMaxHealth)
                    {
                        // Looked up on each call; a null result means the entity has no such
                        // component and nothing is changed.
                        var healthData = mapEntityState.GetComponentData<HealthComponentOverridableData>();

                        if (healthData != null)
                        {
                            healthData.MaxHealthModifiable.ValueModifier += amountToAdd;
                            didModify = true;
                        }
                    }
                }
                    break;
                case BacteriaModifierApplicationType.Percentage:
                {
                    // Whole percent to fraction, so 20 adds 0.2 to the max health percent
                    // modifier.
                    var newAmount = (float)amountToAdd * 0.01f;

                    if (Type == BacteriaModifierType.MapEntityMaxHealth)
                    {
                        var healthData = mapEntityState.GetComponentData<HealthComponentOverridableData>();

                        if (healthData != null)
                        {
                            healthData.MaxHealthModifiable.PercentModifier += newAmount;
                            didModify = true;
                        }
                    }
                }
                    break;
            }

            // True only when the health component was found and changed.
            return didModify;
        }

        /// <summary>
        /// Shared by plain and battle troops. Most types add to one stat; damage and the two range
        /// types work on a min/max pair, and ranged offense is applied only to ranged troops. Types
        /// with no case for the current application type return false.
        /// </summary>
        private bool ModifyTroopStats(ITroopStats troopStats, int amountToAdd, bool troopIsRanged)
        {
            switch (_modifierData.ApplicationType)
            {
                case BacteriaModifierApplicationType.Value:
                {
                    // Integer adds for most stats; min/max stats are handled bound by bound.
                    switch (Type)
                    {
                        case BacteriaModifierType.TroopAttacks:
                            troopStats.Attacks.ValueModifier += amountToAdd;
                            return true;
                        case BacteriaModifierType.TroopDamage:
                        {
                            // Damage's value modifier is a min/max pair: both bounds move by the
                            // same amount, so +2 on a modifier of 1/3 gives 3/5, and the updated
                            // pair is then assigned back through the property.
                            var damage = troopStats.Damage.ValueModifier;
                            damage.min += amountToAdd;
                            damage.max += amountToAdd;
                            troopStats.Damage.ValueModifier = damage;
                            return true;
                        }
                        // TroopBlessed appears only in this Value branch; under Percentage it has
                        // no case and returns false.
                        case BacteriaModifierType.TroopBlessed:
                            troopStats.Blessed.ValueModifier += amountToAdd;
                            return true;
                        case BacteriaModifierType.TroopDefense:
                            troopStats.Defense.ValueModifier += amountToAdd;
                            return true;
                        case BacteriaModifierType.TroopInitiative:
                            troopStats.Initiative.ValueModifier += amountToAdd;
                            return true;
                        case BacteriaModifierType.TroopMeleeAttackResistance:
                            troopStats.MeleeAttack.ResistancePercent.ValueModifier += amountToAdd;
                            return true;
                        case BacteriaModifierType.TroopMeleeOffense:
                            troopStats.MeleeAttack.Offense.ValueModifier += amountToAdd;
                            return true;
                        case BacteriaModifierType.TroopMovement:
                            troopStats.Movement.ValueModifier += amountToAdd;
                            return true;
                        case BacteriaModifierType.TroopIgnoreZoneOfControl:
                        {
                            troopStats.IgnoresZoneOfControlCounter.ValueModifier += amountToAdd;
                            return true;
                        }
                        case BacteriaModifierType.TroopDamageMultiplier:
                        {
                            troopStats.DamageMultiplier.ValueModifier += amountToAdd;
                            return true;
                        }
                        case BacteriaModifierType.TroopRangedAttackResistance:
                        {
                            troopStats.RangedAttack.ResistancePercent.ValueModifier += amountToAdd;
                            return true;
                        }
                        case BacteriaModifierType.TroopRangedOffense:
                        {
                            // Non-ranged troops get no ranged offense: the case breaks out and the
                            // method returns false, and Remove makes the same check with the flag
                            // read at that time.
                            if (troopIsRanged)
                            {
                                troopStats.RangedAttack.Offense.ValueModifier += amountToAdd;
                                return true;
                            }

                            break;
                        }
                        case BacteriaModifierType.TroopRetaliations:
                            troopStats.Retaliations.ValueModifier += amountToAdd;
                            return true;
                        case BacteriaModifierType.TroopAttacksOfOpportunity:
                            troopStats.AttacksOfOpportunity.ValueModifier += amountToAdd;
                            return true;
                        case BacteriaModifierType.TroopHealth:
                            troopStats.MaxHealth.ValueModifier += amountToAdd;
                            return true;
                        case BacteriaModifierType.TroopRangedRange:
                        {
                            // Range bounds shift together like damage, so +1 on a 0/0 modifier
                            // gives 1/1.
                            var range = troopStats.RangedAttack.Range.ValueModifier;
                            range.min += amountToAdd;
                            range.max += amountToAdd;
                            troopStats.RangedAttack.Range.ValueModifier = range;
                            return true;
                        }
                        case BacteriaModifierType.TroopMeleeRange:
                        {
                            // Melee range uses the same read, shift both bounds, assign back
                            // sequence as ranged range.
                            var range = troopStats.MeleeAttack.Range.ValueModifier;
                            range.min += amountToAdd;
                            range.max += amountToAdd;
                            troopStats.MeleeAttack.Range.ValueModifier = range;
                            return true;
                        }
                        case BacteriaModifierType.TroopDeadlyRange:
                            troopStats.RangedAttack.DeadlyRange.ValueModifier += amountToAdd;
                            return true;
                        case BacteriaModifierType.TroopEssenceOrder:
                            troopStats.Essences.Order.ValueModifier += amountToAdd;
                            return true;
                        case BacteriaModifierType.TroopEssenceCreation:
                            troopStats.Essences.Creation.ValueModifier += amountToAdd;
                            return true;
                        case BacteriaModifierType.TroopEssenceChaos:
                            troopStats.Essences.Chaos.ValueModifier += amountToAdd;
                            return true;
                        case BacteriaModifierType.TroopEssenceArcana:
                            troopStats.Essences.Arcana.ValueModifier += amountToAdd;
                            return true;
                        case BacteriaModifierType.TroopEssenceDestruction:
                            troopStats.Essences.Destruction.ValueModifier += amountToAdd;
                            return true;
                        case BacteriaModifierType.TroopSpellDamageResistance:
                        {
                            troopStats.SpellDamageResistancePercent.ValueModifier += amountToAdd;
                            return true;
                        }
                        case BacteriaModifierType.TroopMaxTroopSize:
                        {
                            troopStats.MaxTroopSize.ValueModifier += amountToAdd;
                            return true;
                        }
                    }
                }
                    break;
                case BacteriaModifierApplicationType.Percentage:
                {
                    // Whole percent to fraction, as in the team and commander handlers: 10 adds
                    // 0.1 and its removal subtracts 0.1.
                    var newAmount = (float)amountToAdd * 0.01f;

                    switch (Type)
                    {
                        case BacteriaModifierType.TroopAttacks:
                            troopStats.Attacks.PercentModifier += newAmount;
                            return true;
                        case BacteriaModifierType.TroopDamage:
                            // Unlike the Value branch, damage takes one fraction on
                            // PercentModifier rather than separate changes to min and max.
                            troopStats.Damage.PercentModifier += newAmount;
                            return true;
                        case BacteriaModifierType.TroopDefense:
                            troopStats.Defense.PercentModifier += newAmount;
                            return true;
                        case BacteriaModifierType.TroopInitiative:
                            troopStats.Initiative.PercentModifier += newAmount;
                            return true;
                        case BacteriaModifierType.TroopMeleeAttackResistance:
                            troopStats.MeleeAttack.ResistancePercent.PercentModifier += newAmount;
                            return true;
                        case BacteriaModifierType.TroopMeleeOffense:
                            troopStats.MeleeAttack.Offense.PercentModifier += newAmount;
                            return true;
                        case BacteriaModifierType.TroopMovement:
                            troopStats.Movement.PercentModifier += newAmount;
                            return true;
                        case BacteriaModifierType.TroopIgnoreZoneOfControl:
                        {
                            troopStats.IgnoresZoneOfControlCounter.PercentModifier += newAmount;
                            return true;
                        }
                        case BacteriaModifierType.TroopDamageMultiplier:
                        {
                            troopStats.DamageMultiplier.PercentModifier += newAmount;
                            return true;
                        }
                        case BacteriaModifierType.TroopRangedAttackResistance:
                        {
                            troopStats.RangedAttack.ResistancePercent.PercentModifier += newAmount;
                            return true;
                        }
                        case BacteriaModifierType.TroopRangedOffense:
                        {
                            // Same ranged-only rule as the Value branch: non-ranged troops break
                            // out and return false.
                            if (troopIsRanged)
                            {
                                troopStats.RangedAttack.Offense.PercentModifier += newAmount;
                                return true;
                            }

                            break;
                        }
                        case BacteriaModifierType.TroopRetaliations:
                            troopStats.Retaliations.PercentModifier += newAmount;
                            return true;
                        case BacteriaModifierType.TroopAttacksOfOpportunity:
                            troopStats.AttacksOfOpportunity.PercentModifier += newAmount;
                            return true;
                        case BacteriaModifierType.TroopHealth:
                            troopStats.MaxHealth.PercentModifier += newAmount;
                            return true;
                        case BacteriaModifierType.TroopRangedRange:
                            // Both range types likewise take a single fraction on PercentModifier
                            // instead of shifting min and max.
                            troopStats.RangedAttack.Range.PercentModifier += newAmount;
                            return true;
                        case BacteriaModifierType.TroopMeleeRange:
                            troopStats.MeleeAttack.Range.PercentModifier += newAmount;
                            return true;
                        case BacteriaModifierType.TroopDeadlyRange:
                            troopStats.RangedAttack.DeadlyRange.PercentModifier += newAmount;
                            return true;
                        case BacteriaModifierType.TroopEssenceOrder:
                            troopStats.Essences.Order.PercentModifier += newAmount;
                            return true;
                        case BacteriaModifierType.TroopEssenceCreation:
                            troopStats.Essences.Creation.PercentModifier += newAmount;
                            return true;
                        case BacteriaModifierType.TroopEssenceChaos:
                            troopStats.Essences.Chaos.PercentModifier += newAmount;
                            return true;
                        case BacteriaModifierType.TroopEssenceArcana:
                            troopStats.Essences.Arcana.PercentModifier += newAmount;
                            return true;
                        case BacteriaModifierType.TroopEssenceDestruction:
                            troopStats.Essences.Destruction.PercentModifier += newAmount;
                            return true;
                        case BacteriaModifierType.TroopSpellDamageResistance:
                        {
                            troopStats.SpellDamageResistancePercent.PercentModifier += newAmount;
                            return true;
                        }
                        case BacteriaModifierType.TroopMaxTroopSize:
                        {
                            troopStats.MaxTroopSize.PercentModifier += newAmount;
                            return true;
                        }
                    }
                }
                    // Breaks out when the Percentage switch matched nothing, including
                    // TroopBlessed and ranged offense on a non-ranged troop.
                    break;
                default:
                    // Any application type besides Value and Percentage throws rather than
                    // returning false.
                    throw new NotImplementedException($"BacteriaModifierApplicationType {_modifierData.ApplicationType} not supported");
            }
            
            // Reached when Type has no case for this application type, or ranged offense meets a
            // non-ranged troop.
            return false;
        }
    }
}
