/*
 * Data for one troop ability: display keys, icon, category, movement cost, bacterias, summon
 * settings, targeting, effects and timing.
 */
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Utilities;
using UnityEngine;

namespace SongsOfConquest.Common
{
    public interface ITroopAbilityDefinition : IManifestableObject
    {
        string NameKey { get; }
        string DescriptionKey { get; }
        string SoundKey { get; }
        Sprite Icon { get; }
        TroopAbilityCategory Category { get; }
        int MovementCost { get; }
        SerializableBacteriaDef[] Bacterias { get; }
        /// <summary>
        /// Summon settings: a map entity or a troop to summon, and SummonScalingType choosing
        /// TroopSize or CommanderLevel scaling.
        /// </summary>
        BattleMapEntities MapEntityToSummon { get; }
        TroopReference TroopToSummon { get; }
        TroopAbilitySummonScaling SummonScalingType { get; }
        TroopAbilityTargeting Targeting { get; }
        bool TriggersReload { get; }
        BattleSpecialEffectType SpecialEffect { get; }
        BattleSpecialEffectType SummonEffect { get; }
        /// <summary>
        /// The two delays are floats; one applies before ability effects and one before a new turn.
        /// </summary>
        float DelayBeforeAbilityEffects { get; }
        float DelayBeforeNewTurn { get; }

    }
}
