/*
 * Serializable battle enums: battle kind, what triggered an attack, damage and hurt categories,
 * and the outcome.
 */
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

    [Serializable]
    public enum DamageType
    {
        Invalid = 0,
        Unknown,
        Melee,
        Ranged,
        /// <summary>
        /// Spell is 5, so 4 has no member; Bacteria through ExplosiveBarrelViaSpell continue at 6
        /// to 9.
        /// </summary>
        Spell = 5,
        Bacteria,
        MapEntity,
        ExplosiveBarrel,
        ExplosiveBarrelViaSpell,

        /// <summary>
        /// Other names for Invalid: no attack is possible.
        /// </summary>
        Undefined = Invalid,
        NoDamage = Invalid,
    }

    [Serializable]
    public enum DamageHurtType
    {
        Normal,
        /// <summary>
        /// Massive is 2, so value 1 has no name.
        /// </summary>
        Massive = 2,
    }

    [Serializable]
    public enum BattleOutcome
    {
        Inconclusive,
        Victory,
        Defeat,
        Draw,
        Walkover,

        /// <summary>
        /// Another name for Inconclusive: the battle has no outcome yet.
        /// </summary>
        Unknown = Inconclusive,
        /// <summary>
        /// All these aliases are 0. That is also the default of any BattleOutcome field, so an
        /// unset outcome reads as Inconclusive.
        /// </summary>
        BattleInProgress = Inconclusive,
        Undecided = Inconclusive,
    }
}
