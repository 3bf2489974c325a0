/*
 * Editor data for how a spell's values grow with level, stored as a list of target and amount
 * pairs, plus the code that applies it to one target value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Server.Spells;
using UnityEngine;

namespace SongsOfConquest.Common.Spells
{
    /// <summary>
    /// Pairs a scaled target with the amount added per level step.
    /// </summary>
    [Serializable]
    public class SpellScalingTargetPair
    {
        public SpellScalingTarget Target;
        public int Value;
    }

    [Serializable]
    public class SpellScaling
    {
        public SpellScalingType ScalingType;
        public SpellScalingEffect ScalingEffect;
        public int LevelInterval = 1;

        public List<SpellScalingTargetPair> Targets = new List<SpellScalingTargetPair>();
    }

    public static class SpellScalingExtensions
    {
        public static int GetScaledCustomEffectValue(this SpellScaling scalingData, SpellScalingTarget targetType, int currentTargetValue,
            int ownerLevel)
        {
            // Level is temporarily 1 until an effective way of upgrading spells is decided.
            ownerLevel = 1;
            if (scalingData.ScalingType == SpellScalingType.None) {
                return currentTargetValue;
            }

            // Returns the value unchanged when no pair matches this target; SingleOrDefault throws
            // if two pairs share a target.
            var stat = scalingData.Targets.SingleOrDefault(x => x.Target == targetType);
            if (stat == null) {
                return currentTargetValue;
            }

            var updatedValue = currentTargetValue;
            
            // With interval 1 the first level counts for nothing, so level 3 adds stat.Value
            // twice. Other intervals use integer division: level 5 with interval 2 also adds it
            // twice.
            var level = (scalingData.LevelInterval == 1 ? ownerLevel - 1 : ownerLevel);
            // Only AddToCustomValue changes the value; any other effect returns it as given.
            if (scalingData.ScalingEffect == SpellScalingEffect.AddToCustomValue) {
                var amountToMultiply = Mathf.FloorToInt(level / scalingData.LevelInterval);
                updatedValue += stat.Value * amountToMultiply;
            }
            
            return updatedValue;
        }
    }
}
