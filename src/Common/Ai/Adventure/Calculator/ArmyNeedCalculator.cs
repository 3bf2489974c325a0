/*
 * Scores how much a commander would gain from a given set of prospective troops. The score is a
 * clamped average of three sub-scores: each troop's value from a pooled TroopNeedCalculator, the
 * ranged/melee mix measured against the commander's Power and Toughness skills, and how full the
 * troop slots would be. Reinitialize must run before Calculate or any score property, because all
 * of them read the stored commander and troop sequence. Reset clears both. The troop sequence is
 * enumerated several times (Any, Count, foreach), so a lazily evaluated sequence is re-run on
 * every read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Ai.Adventure.Calculator;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Unit;
using Fennelia.UtilityAI;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Ai.Adventure.Calculator
{
    public class ArmyNeedCalculator : AbstractPoolableAdventureCalculator, IReinitializable<ICommanderState, IEnumerable<PotentialArmyMember>>
    {
        //------------------------
        // Inject
        //------------------------
        [Inject]
        private IAiPool _aiPool;
        [Inject]
        private IFactionLookup _factionLookup;
        
        //------------------------
        // Fields
        //------------------------
        private ICommanderState _commander;
        private IEnumerable<PotentialArmyMember> _troops;

        //---------------------------
        // Properties
        //---------------------------
        public override int InitialPoolCount => 1;

        /// <summary>
        /// Too many troops for the commander's slots only produces a warning and is not rejected.
        /// SlotsScore then works with a negative number of free slots and clamps the result to 1.
        /// </summary>
        public void Reinitialize(ICommanderState commander, IEnumerable<PotentialArmyMember> troops)
        {
            _commander = commander;
            _troops = troops;

            int maxNumTroops = _commander.GetNumTroopSlots();
            int numTroops = _troops.Count();
            if (numTroops > maxNumTroops)
            {
                UnityEngine.Debug.LogWarning($"Trying to calculate the army value for {numTroops} troops but commander (Id: {_commander.Id}) only has {maxNumTroops} slots available");
            }
        }

        public override void Reset()
        {
            base.Reset();
            _commander = null;
            _troops = null;
        }

        public override void Calculate()
        {
            // An empty troop set short-circuits to 0, so CompositionScore and ValueScore are never
            // reached with nothing to average.
            if (_troops.Any())
            {
                // The three sub-scores are combined by AiUtilityScore.Average, and Clamped keeps
                // the result inside the utility range.
                float averagedOut = AiUtilityScore.Average(ValueScore, CompositionScore, SlotsScore);
                NeedScore = AiUtilityScore.Clamped(averagedOut);
            }
            else
            {
                UnityEngine.Debug.Log($"Got empty troop collection when trying to calculate army score for Commander with id: {_commander.Id}. Will default to 0.0");
                NeedScore = 0f;
            }
        }

        public float SlotsScore
        {
            get
            {
                int numArmySlots = _commander.GetNumTroopSlots();
                int numTroops = _troops.Count();
                // With 7 slots and 4 troops, slotsLeft is 3 and the score is 1 - 3/7 ≈ 0.57; a
                // full army gives 1 and an empty one gives 0.
                int slotsLeft = (numArmySlots - numTroops);
                return Mathf.Clamp01(1f - ((float) slotsLeft / (float) numArmySlots));
            }
        }

        public float CompositionScore
        {
            get
            {
                if (!_troops.Any())
                {
                    UnityEngine.Debug.LogWarning("Can not calculate composition value because there are no troops, default to 0");
                    return 0f;
                }
                
                int numRanged = 0;
                foreach (var troop in _troops)
                {
                    // Ranged status comes from the unit definition looked up through the faction
                    // lookup, not from the troop entry itself.
                    if (_factionLookup.GetUnit(troop.Reference).IsRanged())
                    {
                        ++numRanged;
                    }
                }
                float rangedPercent = ((float)numRanged / (float)_troops.Count());

                // Skill level plus one is clamped to 1..4 and scaled by 0.25, so level 0 gives
                // 0.25 and level 3 or higher gives 1.0.
                float powerScaled =
                    Mathf.Clamp((1 + _commander.GetLevelOfSkill(SkillTypes.Power)), 1, 4) * .25f;
                float toughnessScaled =
                    Mathf.Clamp((1 + _commander.GetLevelOfSkill(SkillTypes.Toughness)), 1, 4) * .25f;
                    
                float powerWeighted = powerScaled / (powerScaled + toughnessScaled);
                float toughnessWeighted = toughnessScaled / (powerScaled + toughnessScaled);
                    
                // The ideal equals 0.6 + (power - toughness) / (power + toughness). Power level 2
                // (0.75) with Toughness 0 (0.25) gives 0.6 + 0.75 - 0.25 = 1.1, and equal skills
                // give 0.6.
                float ideal = 0.6f + powerWeighted - toughnessWeighted;

                // The ranged share is stretched by 1.5 before it is compared with the ideal, and
                // the score never drops below 0.5. With 2 ranged of 5 and an ideal of 0.6, the
                // result is 1 - |0.6 - 0.6| = 1. An all-ranged army with the same ideal gives 1 -
                // 0.9 = 0.1, which is raised to 0.5.
                return Mathf.Clamp(1.0f - Mathf.Abs(rangedPercent * 1.5f - ideal), .5f, 1f);
            }
        }

        public float ValueScore
        {
            get
            {
                // A single pooled TroopNeedCalculator is reused for every troop and reinitialized
                // on each pass of the loop.
                TroopNeedCalculator troopNeedCalculator = _aiPool.Calculator.Take<TroopNeedCalculator>();

                List<float> clampedScores = new List<float>();
                foreach (var troop in _troops)
                {
                    troopNeedCalculator.Reinitialize(_commander, troop.Reference);
                    troopNeedCalculator.Calculate();
                    
                    // A troop nobody has recruited yet is scaled by 0.99, so it ranks just below
                    // an otherwise equal troop that has been recruited.
                    float currentScore = (troopNeedCalculator.NeedScore * (troop.IsRecruitedByAnyone ? 1f : .99f));
                    clampedScores.Add(currentScore);
                }

                // Enumerable.Average throws on an empty list, so an empty troop set returns 0
                // here.
                if (!clampedScores.Any())
                {
                    return 0f;
                }

                return clampedScores.Average();
            }
        }
    }
}
