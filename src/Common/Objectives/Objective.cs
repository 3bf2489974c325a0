/*
 * Holds one objective's display and progress data as plain serializable fields, with helpers to
 * copy it field by field and to compare groups.
 */
using System;
using Unity.Mathematics;

namespace SongsOfConquest.Common.Objectives
{
    [Serializable]
    public class Objective
    {
        public string identifier;
        public string name;
        public string objectiveGroup;
        public bool optional;
        public bool showEffects = true;

        public bool hasLocation;
        public int2 location;

        public ObjectiveProgressType progressType;
        public string progressText;
        public int currentValue;
        /// <summary>
        /// Defaults to 1 so progress has a nonzero divisor until a provider sets the real maximum.
        /// </summary>
        public int maxValue = 1;
        public bool canBeCompleted = true;
        public bool isLoseCondition;

        /// <summary>
        /// Current value divided by max, clamped to 0..1: 3 of 4 gives 0.75, and 5 of 4 gives 1.
        /// </summary>
        public float progress => math.clamp((float)currentValue / maxValue, 0,1);

        /// <summary>
        /// Overwrites every field of the target, so a reused instance ends up matching this one.
        /// </summary>
        public void CopyTo(Objective otherObjective)
        {
            otherObjective.identifier = identifier;
            otherObjective.name = name;
            otherObjective.optional = optional;
            otherObjective.showEffects = showEffects;
            otherObjective.objectiveGroup = objectiveGroup;
            otherObjective.hasLocation = hasLocation;
            otherObjective.location = location;
            otherObjective.progressType = progressType;
            otherObjective.progressText = progressText;
            otherObjective.currentValue = currentValue;
            otherObjective.maxValue = maxValue;
            otherObjective.canBeCompleted = canBeCompleted;
            otherObjective.isLoseCondition = isLoseCondition;
        }

        public Objective Copy()
        {
            var objective = new Objective();
            CopyTo(objective);

            return objective;
        }

        /// <summary>
        /// A null or empty group never matches, so two ungrouped objectives are not treated as the
        /// same group.
        /// </summary>
        public bool IsSameGroup(Objective otherObjective)
        {
            return !string.IsNullOrEmpty(objectiveGroup) && objectiveGroup == otherObjective.objectiveGroup;
        }
    }
}
