using System;

namespace SongsOfConquest.Common.Battle
{
    [Serializable]
    public enum BattleType
    {
        Normal,
        Quick,
        Flee,
    }

    [Serializable]
    public enum AttackTrigger
    {
        Invalid = 0,
        Player,
        Retaliation,
        Overwatch,
        Opportunity,
        TroopAttacks,
        Spearwall,
        BlindFury,
    }

    /// <summary>
    /// The value 4 is unused. Spell stays at 5, and later members count up from it.
    /// </summary>
    [Serializable]
    public enum DamageType
    {
        Invalid = 0,
        Unknown,
        Melee,
        Ranged,
        Spell = 5,
        Bacteria,
        MapEntity,
        ExplosiveBarrel,
        ExplosiveBarrelViaSpell
    }

    [Serializable]
    public enum DamageHurtType
    {
        Normal,
        Massive = 2,
    }

    [Serializable]
    public enum BattleOutcome
    {
        Inconclusive,
        Victory,
        Defeat,
        Draw,
        Walkover
    }
}
