/*
 * A serializable spell duration, made of a type plus a number, that converts into a bacteria
 * duration. ToBacteriaDuration maps each SpellDurationType to the BacteriaDurationType of the same
 * name and copies Value into Duration unchanged.
 */
using System;
using SongsOfConquest.Common.Bacterias;
using UnityEngine;

// ReSharper disable once CheckNamespace
namespace SongsOfConquest.Common.Spells {
    [Serializable]
    public class SpellDuration
    {
        public SpellDurationType Type;
        public int Value;

        public BacteriaDuration ToBacteriaDuration()
        {
            // For example, Type BattleRound with Value 3 yields a BacteriaDuration of type
            // BattleRound with Duration 3. Any SpellDurationType value not listed here, such as an
            // out-of-range cast, falls to the discard arm and throws InvalidOperationException
            // naming the type.
            return Type switch
            {
                SpellDurationType.BattleStackRound => new BacteriaDuration { Type = BacteriaDurationType.BattleStackRound, Duration = Value },
                SpellDurationType.BattleStackRoundWithTail => new BacteriaDuration { Type = BacteriaDurationType.BattleStackRoundWithTail, Duration = Value },
                SpellDurationType.BattleRound => new BacteriaDuration { Type = BacteriaDurationType.BattleRound, Duration = Value },
                SpellDurationType.EntireBattle => new BacteriaDuration { Type = BacteriaDurationType.EntireBattle, Duration = Value },
                SpellDurationType.Permanent => new BacteriaDuration { Type = BacteriaDurationType.Permanent, Duration = Value },
                SpellDurationType.Once => new BacteriaDuration { Type = BacteriaDurationType.Once, Duration = Value },
                SpellDurationType.OwnerAttacks => new BacteriaDuration { Type = BacteriaDurationType.OwnerAttacks, Duration = Value },
                SpellDurationType.OwnerAttacksOrUsedTroopAbility => new BacteriaDuration { Type = BacteriaDurationType.OwnerAttacksOrUsedTroopAbility, Duration = Value },
                SpellDurationType.OwnerWasAttacked => new BacteriaDuration { Type = BacteriaDurationType.OwnerWasAttacked, Duration = Value },
                SpellDurationType.OwnerWasDamaged => new BacteriaDuration { Type = BacteriaDurationType.OwnerWasDamaged, Duration = Value },
                _ => throw new InvalidOperationException("Spell duration not implemented for conversion! Type:" + Type.ToString())
            };
        }
    }
}
