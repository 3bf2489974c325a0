/*
 * Scores a bacteria for a commander. Five listed types always score 0.85. Any other type scores
 * 0.1 if the commander already carries that type, and AiUtilityScore.Sometimes otherwise.
 * Reinitialize must set the commander and type before Calculate.
 */
using Fennelia.UtilityAI;
using SongsOfConquest;
using SongsOfConquest.Common.Ai.Adventure.Calculator;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Gamestate;
using System.Linq;
using UnityEngine;

namespace SongsOfConquest.Common.Ai.Adventure.Calculator
{
    public class BacteriaNeedCalculator : AbstractPoolableAdventureCalculator, IReinitializable<ICommanderState, BacteriaTypes>
    {
        //---------------------------
        // Fields
        //---------------------------
        private ICommanderState _commander;
        private BacteriaTypes _bacteria;

        //---------------------------
        // Properties
        //---------------------------
        public override int InitialPoolCount => 1;

        //---------------------------
        // Interface: IReinitializable
        //---------------------------
        public void Reinitialize(ICommanderState commander, BacteriaTypes bacteria)
        {
            _commander = commander;
            _bacteria = bacteria;
        }

        //---------------------------
        // Abstract methods
        //---------------------------
        public override void Calculate()
        {
            switch (_bacteria)
            {
                // These types get 0.85 even if the commander already has them, because the early
                // return skips the duplicate check in the default branch.
                case BacteriaTypes.consume_foul_food_to_grow_faster:
                case BacteriaTypes.good_jungle_food_sense:
                case BacteriaTypes.berserk_frenzy_when_ranged_numbers_depleted:
                case BacteriaTypes.headful_of_purple_brains:
                case BacteriaTypes.smells_delicious:
                    NeedScore = 0.85f;
                    return;
                default:
                    // The low 0.1 score for a type the commander already carries keeps the AI from
                    // chasing a duplicate.
                    NeedScore = AlreadyHaveBacteria ? new AiUtilityScore(0.1f) : CalculateNeed(_bacteria);
                    break;
            }
        }

        /// <summary>
        /// The argument is ignored, and every type that reaches this method gets the same Sometimes
        /// score.
        /// </summary>
        private AiUtilityScore CalculateNeed(BacteriaTypes bacteriaTypes)
        {
            return AiUtilityScore.Sometimes;
        }

        /// <summary>
        /// The match is by BacteriaType only, against the commander's current bacteria list.
        /// </summary>
        private bool AlreadyHaveBacteria =>
            _commander.Bacterias.Any(x => x.BacteriaType == _bacteria);
    }
}
