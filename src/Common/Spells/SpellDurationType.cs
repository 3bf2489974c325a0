/*
 * How long a spell effect lasts. The values are explicit and out of declaration order; for
 * example, BattleStackRoundWithTail is 16.
 */
namespace SongsOfConquest.Common.Spells
{
    public enum SpellDurationType
    {
        BattleStackRound = 0,
        BattleStackRoundWithTail = 16,
        BattleRound = 1,
        EntireBattle = 2,
        Permanent = 3,
        Once = 4,
        OwnerAttacks = 13,
        OwnerWasAttacked = 14,
        OwnerWasDamaged = 15,
        OwnerAttacksOrUsedTroopAbility = 17,
    }
}
