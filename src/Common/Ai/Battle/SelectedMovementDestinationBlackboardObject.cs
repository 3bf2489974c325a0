/*
 * A blackboard entry tying one troop id to a chosen grid position. Both values are serialized and
 * fixed at construction, and since Vector2Int is a struct, Position returns a copy.
 */
using Fennelia.UtilityAI.Blackboard;
using UnityEngine;

namespace SongsOfConquest.Common.Ai.Battle
{
    [System.Serializable]
    public class SelectedMovementDestinationBlackboardObject: IBlackboardObject
    {
        [SerializeField] private int _troopId;
        [SerializeField] private Vector2Int _position;
        
        public int TroopId => _troopId;
        public Vector2Int Position => _position;

        public SelectedMovementDestinationBlackboardObject(int troopId, Vector2Int position)
        {
            _troopId = troopId;
            _position = position;
        }
    }
}
