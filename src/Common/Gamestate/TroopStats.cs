/*
 * Serializable combat statistics of a troop. Most numeric stats are wrapper objects bound by
 * lambdas to private serialized fields that hold the base values. Restrictions set in data narrow
 * the min and max of selected wrappers. Those bounds live in the unserialized wrappers, so
 * ApplyRestrictions runs after construction, after CopyFrom and after Unity deserialization.
 * CopyFrom rebuilds this object from another's base values and lists, PurgeModifiableStats clears
 * modifier state across the wrappers and nested stat blocks, and the GetCopy extension pairs a
 * fresh instance with CopyFrom to make an independent copy.
 */
using System;
using System.Collections.Generic;
using SongsOfConquest.Common.Bacterias;
using Fennelia.Utilities;
using UnityEngine;
using UnityEngine.Serialization;

namespace SongsOfConquest.Common.Gamestate
{
    /// <summary>
    /// One restriction pins a single statistic's allowed range; the range is 0 to 100 unless set
    /// otherwise.
    /// </summary>
    [Serializable]
    public class TroopStatRestriction
    {
        public enum RestrictionStatistic { Defense, Attacks, Movement, Retaliations, Initiative, MaxHealth, AttacksOfOpportunity }
        public RestrictionStatistic Statistic;
        public MinMax Range = new MinMax(0, 100);
    }
    
    [Serializable]
    public class TroopStats : ITroopStats, IPurgeModifiableStats, ISerializationCallbackReceiver
    {
        [SerializeField] private int _tier;
        [SerializeField] private int _defense;
        [SerializeField] private MinMax _damage;
        [SerializeField] private int _movement;
        [SerializeField] private int _initiative;
        [SerializeField] private int _health;
        [SerializeField] private int _damageMultiplier;
        [SerializeField] private int _spellDamageResistance;
        [SerializeField] private int _size;
        [SerializeField] private int _ignoresZoneOfControlCounter;
        [SerializeField] private int _blessed;
        [SerializeField] private EssenceStats _essenceStats = new EssenceStats(true);
        [SerializeField] private TroopAttackStats _meleeAttack = new TroopAttackStats();
        [SerializeField] private TroopAttackStats _rangedAttack = new TroopAttackStats();
        /// <summary>
        /// Attacks, retaliations and attacks of opportunity each default to 1 per troop.
        /// </summary>
        [SerializeField] private int _attacks = 1;
        [SerializeField] private int _retaliations = 1;
        [SerializeField] private int _attacksOfOpportunity = 1;
        /// <summary>
        /// Default cap of 50 troops; HasRoomLeft and AmountOfRoomLeft compare Size against the
        /// wrapper over this field.
        /// </summary>
        [SerializeField] private int _maxTroopSize = 50;
        [SerializeField] private List<BacteriaOwnerStatus> _statuses = new List<BacteriaOwnerStatus>();
        [SerializeField] private bool _canPerformAttacksOfOpportunity = true;
        [SerializeField] private List<TroopStatRestriction> _restrictions = new List<TroopStatRestriction>();
        
        /// <summary>
        /// Binds each wrapper to its backing field, so reading or writing a wrapper's base goes
        /// straight to the serialized data.
        /// </summary>
        public TroopStats()
        {
            Defense = new ModifiableStatsInt(() => _defense, x => _defense = x);
            Attacks = new ModifiableStatsInt(() => _attacks, x => _attacks = x);
            Retaliations = new ModifiableStatsInt(() => _retaliations, x => _retaliations = x);
            AttacksOfOpportunity = new ModifiableStatsInt(() => _attacksOfOpportunity, x => _attacksOfOpportunity = x);
            Damage = new ModifiableStatsMinMax(() => _damage, x => _damage = x, () => 1, false);
            Movement = new ModifiableStatsInt(() => _movement, x => _movement = x);
            Initiative = new ModifiableStatsInt(() => _initiative, x => _initiative = x);
            MaxHealth = new ModifiableStatsInt(() => _health, x => _health = x);
            // Supplies the constant values -200 and 80 as its third and fifth arguments; in
            // TeamStats, the fifth argument is the reader for the cap's maximum.
            SpellDamageResistancePercent = new ModifiableStatsInt(() => _spellDamageResistance, x => _spellDamageResistance = x, () => -200, null, () => 80, null);
            MaxTroopSize = new ModifiableStatsInt(() => _maxTroopSize, x => _maxTroopSize = x);
            IgnoresZoneOfControlCounter = new ModifiableStatsInt(() => _ignoresZoneOfControlCounter, x => _ignoresZoneOfControlCounter = x);
            DamageMultiplier = new ModifiableStatsInt(() => _damageMultiplier, x => _damageMultiplier = x);
            Blessed = new ModifiableStatsInt(() => _blessed, x => _blessed = x);
            // Must come after every wrapper is assigned, since ApplyRestrictions calls into them.
            ApplyRestrictions();
        }

        /// <summary>
        /// Each restriction overwrites both the min and the max of its statistic, so when two
        /// restrictions name the same statistic the later one in the list wins. A statistic value
        /// with no case, such as an integer cast outside the enum, throws InvalidOperationException
        /// and leaves the remaining restrictions unapplied.
        /// </summary>
        private void ApplyRestrictions()
        {
            foreach (var restriction in _restrictions)
            {
                switch (restriction.Statistic)
                {
                    case TroopStatRestriction.RestrictionStatistic.Defense:
                        Defense.OverwriteMinValue(restriction.Range.min);
                        Defense.OverwriteMaxValue(restriction.Range.max);
                        break;
                    case TroopStatRestriction.RestrictionStatistic.Attacks:
                        Attacks.OverwriteMinValue(restriction.Range.min);
                        Attacks.OverwriteMaxValue(restriction.Range.max);
                        break;
                    case TroopStatRestriction.RestrictionStatistic.Movement:
                        Movement.OverwriteMinValue(restriction.Range.min);
                        Movement.OverwriteMaxValue(restriction.Range.max);
                        break;
                    case TroopStatRestriction.RestrictionStatistic.Retaliations:
                        Retaliations.OverwriteMinValue(restriction.Range.min);
                        Retaliations.OverwriteMaxValue(restriction.Range.max);
                        break;
                    case TroopStatRestriction.RestrictionStatistic.AttacksOfOpportunity:
                        AttacksOfOpportunity.OverwriteMinValue(restriction.Range.min);
                        AttacksOfOpportunity.OverwriteMaxValue(restriction.Range.max);
                        break;
                    case TroopStatRestriction.RestrictionStatistic.Initiative:
                        Initiative.OverwriteMinValue(restriction.Range.min);
                        Initiative.OverwriteMaxValue(restriction.Range.max);
                        break;
                    case TroopStatRestriction.RestrictionStatistic.MaxHealth:
                        MaxHealth.OverwriteMinValue(restriction.Range.min);
                        MaxHealth.OverwriteMaxValue(restriction.Range.max);
                        break;
                    default:
                        throw new InvalidOperationException($"Restriction not supported. Needs code. Type: {restriction.Statistic}");
                }
            }
        }

        public IEssenceStats Essences
        {
            get => _essenceStats;
            set => _essenceStats = (EssenceStats)value;
        }

        public ITroopAttackStats MeleeAttack
        {
            get => _meleeAttack;
            set => _meleeAttack = (TroopAttackStats)value;
        }

        public ITroopAttackStats RangedAttack
        {
            get => _rangedAttack;
            set => _rangedAttack = (TroopAttackStats)value;
        }

        public IMinMaxModifiableStats<int> Defense { get; }
        public IMinMaxModifiableStats<int> Attacks { get; }
        public IMinMaxModifiableStats<int> Retaliations { get; }
        public IMinMaxModifiableStats<int> AttacksOfOpportunity { get; }
        public IModifiableStats<MinMax> Damage { get; }
        public IModifiableStats<int> DamageMultiplier { get; }
        public IMinMaxModifiableStats<int> Movement { get; }
        public IMinMaxModifiableStats<int> Initiative { get; }
        public IMinMaxModifiableStats<int> MaxHealth { get; }
        public IModifiableStats<int> SpellDamageResistancePercent { get; }
        public IMinMaxModifiableStats<int> MaxTroopSize { get; }

        public IList<BacteriaOwnerStatus> Statuses
        {
            get => _statuses;
            set => _statuses = (List<BacteriaOwnerStatus>) value;
        }

        /// <summary>
        /// Size is a plain serialized field with no wrapper, so modifiers and restrictions never
        /// touch it.
        /// </summary>
        public int Size
        {
            get => _size;
            set => _size = value;
        }

        public bool CanPerformAttacksOfOpportunity
        {
            get => _canPerformAttacksOfOpportunity;
            set => _canPerformAttacksOfOpportunity = value;
        }

        public IModifiableStats<int> IgnoresZoneOfControlCounter { get; }
        public IMinMaxModifiableStats<int> Blessed { get; }
        public IEnumerable<TroopStatRestriction> Restrictions => _restrictions;

        /// <summary>
        /// Damage and Blessed are both read through GetValue, so modifiers count. Blessed above
        /// zero collapses the damage with ToMax, below zero with ToMin, and exactly zero returns
        /// the modified damage unchanged.
        /// </summary>
        public MinMax DamageWithBlessedStatus
        {
            get
            {
                var damage = Damage.GetValue();
                if (Blessed.GetValue() > 0)
                {
                    return damage.ToMax();
                }
                else if (Blessed.GetValue() < 0)
                {
                    return damage.ToMin();
                }

                return damage;
            }
        }

        public int Tier
        {
            get => _tier;
            set => _tier = value;
        }
        
        /// <summary>
        /// Copies base values via OriginalValue, plus Size, Tier and the attack-of-opportunity
        /// flag, and hands the attack and essence blocks to their own CopyFrom. The statuses and
        /// restrictions lists are cleared and refilled rather than replaced, so this object keeps
        /// its own list instances. Restrictions are re-applied last because the copied list can
        /// differ from the one applied before.
        /// </summary>
        public void CopyFrom(ITroopStats other)
        {
            _tier = other.Tier;
            _meleeAttack.CopyFrom(other.MeleeAttack);
            _rangedAttack.CopyFrom(other.RangedAttack);
            _essenceStats.CopyFrom(other.Essences);
            _defense = other.Defense.OriginalValue;
            _attacks = other.Attacks.OriginalValue;
            _retaliations = other.Retaliations.OriginalValue;
            _attacksOfOpportunity = other.AttacksOfOpportunity.OriginalValue;
            _damage = other.Damage.OriginalValue;
            _movement = other.Movement.OriginalValue;
            _initiative = other.Initiative.OriginalValue;
            _health = other.MaxHealth.OriginalValue;
            _size = other.Size;
            _spellDamageResistance = other.SpellDamageResistancePercent.OriginalValue;
            _maxTroopSize = other.MaxTroopSize.OriginalValue;
            _canPerformAttacksOfOpportunity = other.CanPerformAttacksOfOpportunity;
            _ignoresZoneOfControlCounter = other.IgnoresZoneOfControlCounter.OriginalValue;
            _damageMultiplier = other.DamageMultiplier.OriginalValue;
            _blessed = other.Blessed.OriginalValue;
            _statuses.Clear();
            _statuses.AddRange(other.Statuses);
            _restrictions.Clear();
            _restrictions.AddRange(other.Restrictions);
            ApplyRestrictions();
        }

        /// <summary>
        /// Covers the thirteen wrappers created in the constructor plus the melee and ranged attack
        /// blocks and the essences. A wrapper added to the constructor needs a matching line here.
        /// </summary>
        public void PurgeModifiableStats()
        {
            Defense.PurgeModifiableStats();
            Attacks.PurgeModifiableStats();
            Retaliations.PurgeModifiableStats();
            AttacksOfOpportunity.PurgeModifiableStats();
            Damage.PurgeModifiableStats();
            Movement.PurgeModifiableStats();
            Initiative.PurgeModifiableStats();
            MaxHealth.PurgeModifiableStats();
            MeleeAttack.PurgeModifiableStats();
            RangedAttack.PurgeModifiableStats();
            Essences.PurgeModifiableStats();
            SpellDamageResistancePercent.PurgeModifiableStats();
            MaxTroopSize.PurgeModifiableStats();
            IgnoresZoneOfControlCounter.PurgeModifiableStats();
            DamageMultiplier.PurgeModifiableStats();
            Blessed.PurgeModifiableStats();
        }

        /// <summary>
        /// Nothing needs preparing before serialization; only the after-deserialize hook has work.
        /// </summary>
        public void OnBeforeSerialize()
        {
        }

        public void OnAfterDeserialize()
        {
            // Wrapper properties are not serialized, so restriction bounds are gone after loading.
            // Reapplying them from the deserialized _restrictions list restores them.
            ApplyRestrictions();
        }
    }
    
    public static class TroopStatsExtensions
    {
        /// <summary>
        /// Returns a new TroopStats filled by CopyFrom. The copy has freshly created wrappers and
        /// its own lists, holding only what CopyFrom transfers.
        /// </summary>
        public static ITroopStats GetCopy(this ITroopStats stats)
        {
            TroopStats objectCopy = new TroopStats();
            objectCopy.CopyFrom(stats);
            return objectCopy;
        }
    }
}
