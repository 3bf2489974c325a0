/*
 * Scores an experience gain for a commander. It takes the gain as a fraction of the commander's
 * current experience, clamped to 0..1 and treated as 1 when the commander has none. That fraction
 * is halved if the gain does not reach a new level, then passed through a cubic ease-out curve.
 */
using Fennelia.UtilityAI;
using Fennelia.Utilities;
using SongsOfConquest.Common.Ai.Adventure.Calculator;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Levels;
using UnityEngine;

namespace SongsOfConquest.Common.Ai.Adventure.Calculator
{
    public class ExperienceNeedCalculator : AbstractPoolableAdventureCalculator, IReinitializable<ICommanderState, int>
    {
        //---------------------------
        // Fields
        //---------------------------
        private ICommanderState _commander;
        private int _experience;

        //---------------------------
        // Properties
        //---------------------------
        public override int InitialPoolCount => 1;

        //---------------------------
        // Interface: IReinitializable
        //---------------------------
        public void Reinitialize(ICommanderState commander, int experience)
        {
            _commander = commander;
            _experience = experience;
        }
        
        //---------------------------
        // Abstract methods
        //---------------------------
        public override void Calculate()
        {
            NeedScore = Fennelia.Utilities.Curves.CubicEaseOut.Evaluate(PercentageAdded * GainedLevels);
        }

        private float PercentageAdded
        {
            get
            {
                // A commander with zero experience returns 1 directly, which avoids a division by
                // zero below.
                if (_commander.Stats.Experience == 0)
                {
                    return 1f;
                }

                // A gain of 200 for a commander holding 1000 gives 0.2; gains larger than the
                // current total are capped at 1.
                return Mathf.Clamp01(_experience / (float)_commander.Stats.Experience);
            }
        }

        private float GainedLevels
        {
            get
            {
                int currentLevel = CommanderLevelUtility.GetLevelFromExperience(_commander.Stats.Experience);
                // If the gain adds less than one level the factor is 0.5, otherwise 1. Continuing
                // the example, 0.2 × 0.5 = 0.1 is what enters the curve.
                return CommanderLevelUtility.GetLevelFromExperience(_commander.Stats.Experience + _experience) - currentLevel < 1f
                    ? .5f
                    : 1f;
            }
        }
    }
}
