/*
 * A blackboard entry that stores only a team id, fixed at construction, and carries no other
 * value.
 */
using Fennelia.UtilityAI.Blackboard;
using UnityEngine;

namespace SongsOfConquest.Common.Ai.Battle
{
    [System.Serializable]
    public class IsDoneCastingSpellsBlackboardObject: IBlackboardObject
    {
        [SerializeField] private int _teamId;
        public int TeamId => _teamId;
        
        public IsDoneCastingSpellsBlackboardObject(int teamId)
        {
            _teamId = teamId;
        }
    }
}
