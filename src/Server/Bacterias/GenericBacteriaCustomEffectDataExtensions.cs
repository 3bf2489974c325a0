/*
 * Computes the custom effect value a bacteria actually applies for a given caster. The configured
 * value is first adjusted by the caster's scaling level, then scaled by the caster's spell damage
 * power. The tooltip provider and the battle bacteria both call it, so tooltips and applied
 * effects use the same number.
 */
using SongsOfConquest.Common.Bacterias;
using UnityEngine;

namespace SongsOfConquest.Server.Bacterias
{
    public static class GenericBacteriaCustomEffectDataExtensions
    {
        public static int GetScaledCustomEffectValue(this GenericBacteriaCustomEffectData customEffectData, BacteriaCasterInformation casterInformation)
        {
            var customEffectValue = customEffectData.CustomEffectValue;
            // With any other ScalingLevelEffect, the value is left unchanged. A multiply with
            // scaling level 0 gives 0.
            switch (customEffectData.ScalingLevelEffect)
            {
                case ScalingLevelEffect.AddScalingLevelToCustomValue:
                    customEffectValue += casterInformation.ScalingLevel;
                    break;
                case ScalingLevelEffect.MultiplyCustomEffectValueWithScalingLevel:
                    customEffectValue *= casterInformation.ScalingLevel;
                    break;
            }

            //if the CustomEffect-Spell-type affects the target, based on the caster's %-based spell-damage-power this custom value will be increased or decreased
            if (!customEffectData.IsNotAffectedBySpellPower)
            {
                // Spell power applies to Spell and Bacteria damage types and to ChainFromTarget
                // whatever its damage type, unless the data opts out.
                if (customEffectData.DamageType == Common.Battle.DamageType.Spell ||
                    customEffectData.CustomEffect == GenericBacteriaCustomEffect.ChainFromTarget ||
                    customEffectData.DamageType == Common.Battle.DamageType.Bacteria)
                {
                    // Example: value 10, add scaling level 2 gives 12; at 25 percent spell power
                    // the factor is 1.25, giving 15. Negative percentages shrink the value.
                    // Mathf.RoundToInt rounds .5 cases to the even integer.
                    var factor = 1f + casterInformation.SpellDamagePowerPercent * 0.01f;
                    customEffectValue = Mathf.RoundToInt(customEffectValue * factor);
                }
            }

            return customEffectValue;
        }
    }
}
