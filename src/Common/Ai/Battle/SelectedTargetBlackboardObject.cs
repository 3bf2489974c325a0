/*
 * A blackboard entry recording that an attacking troop of a given team chose a target troop in a
 * given round, along with the attack mode. Every field is serialized and set only through the
 * constructor.
 */
using Fennelia.UtilityAI.Blackboard;
using UnityEngine;

namespace SongsOfConquest.Common.Ai.Battle
{
    [System.Serializable]
    public class SelectedTargetBlackboardObject: IBlackboardObject
    {
        /// <summary>
        /// Unity saves enum fields as their underlying integer. Inserting or reordering members
        /// changes the meaning of modes already stored, so new members belong at the end.
        /// </summary>
        public enum TargetAttackMode
        {
            Kill,
            PutInZoneOfControl,
            Tank,
            Maim,
            Kiss
        }
        
        [SerializeField] private int _attackingTroopId;
        [SerializeField] private int _attackingTroopTeamId;
        [SerializeField] private int _targetTroopId;
        [SerializeField] private int _roundOfDecision;
        [SerializeField] private TargetAttackMode _mode;
        
        public int AttackingTroopId => _attackingTroopId;
        public int AttackingTroopTeamId => _attackingTroopTeamId;
        public int TargetTroopId => _targetTroopId;
        public int RoundOfDecision => _roundOfDecision;
        public TargetAttackMode Mode => _mode;

        public SelectedTargetBlackboardObject(
            int attackingTroopId,
            int attackingTroopTeamId, 
            int targetTroopId, 
            int roundOfDecision,
            TargetAttackMode mode)
        {
            _attackingTroopId = attackingTroopId;
            _attackingTroopTeamId = attackingTroopTeamId;
            _targetTroopId = targetTroopId;
            _roundOfDecision = roundOfDecision;
            _mode = mode;
        }
    }
}
