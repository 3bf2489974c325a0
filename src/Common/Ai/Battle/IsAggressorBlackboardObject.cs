/*
 * A blackboard entry storing a team's aggressor flag, its raw aggression value and the round of
 * decision. The aggression bands are worked out from the stored value on each read.
 */
using Fennelia.UtilityAI.Blackboard;
using UnityEngine;

namespace SongsOfConquest.Common.Ai.Battle
{
    [System.Serializable]
    public class IsAggressorBlackboardObject: IBlackboardObject
    {
        [SerializeField] private int _teamId;
        [SerializeField] private bool _isAggressor;
        [SerializeField] private float _aggression;
        [SerializeField] private int _roundOfDecision;

        public int TeamId => _teamId;
        public bool IsAggressor => _isAggressor;
        /// <summary>
        /// The bands overlap and their bounds are inclusive. 0.7 is High but not VeryHigh; 0.3 is
        /// Low but not VeryLow; 0.5 is Medium; 0.65 counts as High and 0.35 as Low.
        /// </summary>
        public bool VeryHighAggression => _aggression >= .8f;
        public bool HighAggression => _aggression >= .65f;
        public bool MediumAggression => !HighAggression && !LowAggression;
        public bool LowAggression => _aggression <= .35f;
        public bool VeryLowAggression => _aggression <= .2f;
        
        public int RoundOfDecision => _roundOfDecision;

        public IsAggressorBlackboardObject(int teamId, bool isAggressor, float aggression, int roundOfDecision)
        {
            _teamId = teamId;
            _isAggressor = isAggressor;
            _aggression = aggression;
            _roundOfDecision = roundOfDecision;
        }
    }
}
