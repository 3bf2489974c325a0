/*
 * Troop combat stats: tier, essences, separate melee and ranged attack stats, and modifiable
 * defense, damage, movement, health and more. They also include statuses, a current size,
 * restrictions and CopyFrom, and TroopTier names the tier values.
 */
using System.Collections.Generic;
using Fennelia.Utilities;
using SongsOfConquest.Common.Bacterias;

namespace SongsOfConquest.Common.Gamestate
{
    public interface ITroopStats
    {
        // 0 = low, 1 = medium, 2 = high
        int Tier { get; set; }

        IEssenceStats Essences { get; set; }
        ITroopAttackStats MeleeAttack { get; set; }
        ITroopAttackStats RangedAttack { get; set; }

        IMinMaxModifiableStats<int> Defense { get; }
        IMinMaxModifiableStats<int> Attacks { get; }
        IMinMaxModifiableStats<int> Retaliations { get; }
        IMinMaxModifiableStats<int> AttacksOfOpportunity { get; }

        IModifiableStats<MinMax> Damage { get; }
        MinMax DamageWithBlessedStatus { get; }
        IModifiableStats<int> DamageMultiplier { get; }
        IMinMaxModifiableStats<int> Movement { get; }
        IMinMaxModifiableStats<int> Initiative { get; }
        IMinMaxModifiableStats<int> MaxHealth { get; }
        IModifiableStats<int> SpellDamageResistancePercent { get; }
        IMinMaxModifiableStats<int> MaxTroopSize { get; }

        IList<BacteriaOwnerStatus> Statuses { get; set; }
        /// <summary>
        /// Size is a plain settable int, separate from the modifiable MaxTroopSize.
        /// </summary>
        int Size { get; set; }
        bool CanPerformAttacksOfOpportunity { get; set; }
        IModifiableStats<int> IgnoresZoneOfControlCounter { get; }

        IMinMaxModifiableStats<int> Blessed { get; }

        void CopyFrom(ITroopStats other);

        IEnumerable<TroopStatRestriction> Restrictions { get; }
    }

    /// <summary>
    /// Tier is stored as an int, and these values match it, so (TroopTier)stats.Tier gives High for
    /// 2.
    /// </summary>
    public enum TroopTier
    {
        Low = 0,
        Medium = 1,
        High = 2
    }
}
