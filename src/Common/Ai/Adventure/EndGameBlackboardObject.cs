/*
 * Serializable blackboard entry with a team id, a round number and whether assault is possible;
 * Reconfigure updates the round and assault flag in place while the team stays fixed.
 */
using System;
using Fennelia.UtilityAI.Blackboard;
using UnityEngine;

namespace SongsOfConquest.Common.Ai.Adventure
{
    [Serializable]
    public class EndGameBlackboardObject : IBlackboardObject
    {
        [SerializeField] private int _teamId;
        [SerializeField] private int _round;
        [SerializeField] private bool _canAssault;

        public int TeamId => _teamId;
        public int Round => _round;
        public bool CanAssault => _canAssault;

        public EndGameBlackboardObject(int teamId, int round, bool canAssault)
        {
            _teamId = teamId;
            _round = round;
            _canAssault = canAssault;
        }

        public void Reconfigure(int round, bool canAssault)
        {
            _round = round;
            _canAssault = canAssault;
        }
    }
}
