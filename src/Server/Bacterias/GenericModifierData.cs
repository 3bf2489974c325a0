/*
 * Defines the kinds of custom effect a generic bacteria modifier can carry, and a serializable
 * record pairing an effect with its two values, damage type, flags and scaling rule.
 */
using System;
using SongsOfConquest.Common.Battle;

namespace SongsOfConquest.Server.Bacterias
{
    public enum GenericBacteriaCustomEffect
    {
        None,
        Damage,
        KillAmount,
        Refresh,
        Weary,
        InvulnerableRestriction,
        /// <summary>
        /// Explicit numbers break the implicit order. The members up to InvulnerableRestriction run
        /// from 0 to 5, TargetAdjacent is 6, ChainFromTarget is 8, then come Push 9, Aura 10 and
        /// GenerateEssence 11, leaving 7 unassigned.
        /// </summary>
        MagicImmunityRestriction = 12,

        // Attack Action Special modifiers
        TargetAdjacent = 6,
        ChainFromTarget = 8,
        Push,
        Aura,
        /// <summary>
        /// A member added after this one without an explicit value would take 12, the value
        /// MagicImmunityRestriction already holds.
        /// </summary>
        GenerateEssence
    }

    [Serializable]
    public struct GenericBacteriaCustomEffectData
    {
        public GenericBacteriaCustomEffect CustomEffect;
        public int CustomEffectValue;
        public int SecondaryCustomEffectValue;
        public DamageType DamageType;
        public bool ExecuteOnInfection;
        public bool IsNotAffectedBySpellPower;
        public ScalingLevelEffect ScalingLevelEffect;
    }
}
