/*
 * A blackboard entry recording whether one team has lost and the round in which that was decided.
 * All three values are serialized and set only by the constructor, so a changed result needs a new
 * object.
 */
using Fennelia.UtilityAI.Blackboard;
using UnityEngine;

namespace SongsOfConquest.Common.Ai.Battle
{
    [System.Serializable]
    public class HasLostBlackboardObject: IBlackboardObject
    {
        [SerializeField] private int _teamId;
        [SerializeField] private bool _hasLost;
        [SerializeField] private int _roundOfDecision;
        
        public int TeamId => _teamId;
        public bool HasLost => _hasLost;
        public int RoundOfDecision => _roundOfDecision;

        public HasLostBlackboardObject(int teamId, bool hasLost, int roundOfDecision)
        {
            _teamId = teamId;
            _hasLost = hasLost;
            _roundOfDecision = roundOfDecision;
        }
    }
}
