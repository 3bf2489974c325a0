/*
 * Holds the editor-set rules for how a bacteria's effects grow with level, and applies them.
 * GetScaledModifiers multiplies a list of modifiers by the number of level intervals the owner has
 * passed. GetScaledCustomEffectValue scales one custom effect value by the caster's scaling level
 * and then by spell power. Both read LevelInterval as the step size. In GetScaledModifiers and the
 * doubling effect, an interval of 1 starts counting only from level 2.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Server.Bacterias;
using UnityEngine;
using UnityEngine.Scripting;

namespace SongsOfConquest.Common.Bacterias
{
    [Serializable]
    public class BacteriaScaling
    {
        public BacteriaScalingType ScalingType;

        /// <summary>
        /// Editor visibility depends on the string names of the fields and methods below, so
        /// renaming them changes what the level editor shows.
        /// </summary>
        [LevelEditorHideIf("ScalingType", BacteriaScalingType.None)]
        public BacteriaScalingEffect ScalingEffect;
        
        [LevelEditorShowIf("ShowIfScalingIsCustomEffectEditor")]
        public GenericBacteriaCustomEffect CustomEffectTarget;
        [LevelEditorShowIf("ShowIfScalingIsAddEditor")]
        public int AddToCustomValue;

        /// <summary>
        /// [Preserve] keeps these methods from being stripped, since they are reached only through
        /// the names given in the attributes.
        /// </summary>
        [Preserve]
        private bool ShowIfScalingIsCustomEffectEditor() =>
            ScalingEffect == BacteriaScalingEffect.DoubleByInterval ||
            ScalingEffect == BacteriaScalingEffect.MultiplyWithLevel;

        [Preserve]
        private bool ShowIfScalingIsAddEditor() => ScalingEffect == BacteriaScalingEffect.AddToCustomValue;

        [LevelEditorHideIf("ScalingType", BacteriaScalingType.None)]
        public int LevelInterval = 1;

        [LevelEditorShowIf("ScalingEffect", BacteriaScalingEffect.AddModifiers)]
        public List<BacteriaModifierData> ModifierData = new List<BacteriaModifierData>();
    }

    public static class BacteriaScalingExtensions
    {
        public static List<BacteriaModifierData> GetScaledModifiers(this BacteriaScaling scalingData, int ownerLevel)
        {
            if (scalingData.ScalingEffect != BacteriaScalingEffect.AddModifiers)
            {
                // Null, not an empty list, means this scaling adds no modifiers, so callers must
                // check for it; an empty list means no interval has been passed yet.
                return null;
            }

            var result = new List<BacteriaModifierData>();
            
            // With an interval of 1 the first level counts for nothing, so owner level 3 gives 2
            // multiples. With interval 2, level 5 gives 5/2 = 2 by integer division. An interval
            // of 0 throws DivideByZeroException.
            var level = (scalingData.LevelInterval == 1 ? ownerLevel - 1 : ownerLevel);
            var amountToMultiply = Mathf.FloorToInt(level / scalingData.LevelInterval);

            if (amountToMultiply > 0)
            {
                // Each modifier is rebuilt as a new object with only AmountToAdd scaled, so the
                // stored ModifierData list is not changed.
                result.AddRange(scalingData.ModifierData.Select(data => new BacteriaModifierData(data.Propagation, data.Type,
                    data.AmountToAdd * amountToMultiply, data.ApplicationType, data.Filters, data.FilterEvaluation)));
            }

            return result;
        }
        
        public static int GetScaledCustomEffectValue(this BacteriaScaling scalingData, GenericBacteriaCustomEffectData customEffectData,
            BacteriaCasterInformation casterInformation)
        {
            var updatedValue = customEffectData.CustomEffectValue;
            // Level scaling touches only the effect named by CustomEffectTarget. Other effects
            // keep their base value but can still get the spell power boost below.
            if (scalingData.ScalingType != BacteriaScalingType.None && scalingData.ScalingEffect != BacteriaScalingEffect.AddModifiers &&
                customEffectData.CustomEffect == scalingData.CustomEffectTarget)
            {
                switch (scalingData.ScalingEffect)
                {
                    case BacteriaScalingEffect.MultiplyWithLevel:
                        // For example, base 10 at scaling level 3 gives 30.
                        updatedValue = customEffectData.CustomEffectValue * casterInformation.ScalingLevel;
                        break;
                    case BacteriaScalingEffect.DoubleByInterval:
                        // Interval 1 at level 4 gives three doublings, so 10 becomes 80. Interval
                        // 2 at level 5 gives floor(2.5) = 2, so 10 becomes 40.
                        var timesToMultiply =
                            (int)Mathf.Floor((scalingData.LevelInterval == 1 ? (casterInformation.ScalingLevel - 1) : casterInformation.ScalingLevel) / (float)scalingData.LevelInterval);
                        for (int i = 0; i < timesToMultiply; i++)
                        {
                            updatedValue *= 2;
                        }
                        break;
                    case BacteriaScalingEffect.AddToCustomValue:
                        // Unlike the doubling case, the level is not reduced by one here: level 4,
                        // interval 2 and add 5 turn 10 into 20.
                        var amountToMultiply = Mathf.FloorToInt(casterInformation.ScalingLevel / (float)scalingData.LevelInterval);
                        updatedValue = customEffectData.CustomEffectValue + scalingData.AddToCustomValue * amountToMultiply;
                        break;
                }
            }

            if (customEffectData.IsNotAffectedBySpellPower)
            {
                return updatedValue;
            }
            
            // Spell damage, bacteria damage and ChainFromTarget effects scale with spell power;
            // other effects return the level-scaled value as it is.
            if (customEffectData.DamageType == Battle.DamageType.Spell || 
                customEffectData.CustomEffect == GenericBacteriaCustomEffect.ChainFromTarget ||
                customEffectData.DamageType == Battle.DamageType.Bacteria)
            {
                // SpellDamagePowerPercent is a whole percentage: 25 gives a 1.25 multiplier, so 20
                // becomes 25.
                float powerMultiplier = 1.0f + (float)casterInformation.SpellDamagePowerPercent * 0.01f;
                updatedValue = Mathf.RoundToInt((float)updatedValue * powerMultiplier);
            }

            return updatedValue;
        }
    }
}
