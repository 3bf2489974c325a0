/*
 * A blackboard entry recording whether one team is the siege defender and the round in which that
 * was decided. All three fields are serialized and set only through the constructor, so a
 * different value needs a new object.
 */
using Fennelia.UtilityAI.Blackboard;
using UnityEngine;

namespace SongsOfConquest.Common.Ai.Battle
{
    [System.Serializable]
    public class IsSiegeDefenderBlackboardObject: IBlackboardObject
    {
        [SerializeField] private int _teamId;
        [SerializeField] private bool _isSiegeDefender;
        [SerializeField] private int _roundOfDecision;

        public int TeamId => _teamId;
        public bool IsSiegeDefender => _isSiegeDefender;
        public int RoundOfDecision => _roundOfDecision;

        public IsSiegeDefenderBlackboardObject(int teamId, bool isSiegeDefender, int roundOfDecision)
        {
            _teamId = teamId;
            _isSiegeDefender = isSiegeDefender;
            _roundOfDecision = roundOfDecision;
        }
    }
}
