/*
 * Keeps the battle AI's blackboard entries in a list; SerializeReference lets Unity store each
 * element by its own concrete type.
 */
using System.Collections.Generic;
using Fennelia.UtilityAI.Blackboard;
using UnityEngine;

namespace SongsOfConquest.Common.Ai.Battle
{
    [System.Serializable]
    public class AiBattleState: IAiBattleState
    {
        [SerializeReference]
        private List<IBlackboardObject> _blackboardObjects = new();
        
        public List<IBlackboardObject> BlackboardObjects => _blackboardObjects;
    }
}
