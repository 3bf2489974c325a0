/*
 * A blackboard entry that pairs a fixed team id with a SavedLastTurn flag. Unlike the id, the flag
 * can be reassigned on the existing entry.
 */
using Fennelia.UtilityAI.Blackboard;
using UnityEngine;

namespace SongsOfConquest.Common.Ai.Battle
{
    [System.Serializable]
    public class EssenceForecastBlackboardObject: IBlackboardObject
    {
        [SerializeField] private int _teamId;
        public int TeamId => _teamId;
        
        public bool SavedLastTurn { get; set; }

        public EssenceForecastBlackboardObject(int teamId, bool savedLastTurn)
        {
            _teamId = teamId;
            SavedLastTurn = savedLastTurn;
        }
    }
}
