/*
 * A serializable blackboard entry that records the role chosen for a troop, the troop's team and
 * the round of the decision. The fields are Unity-serialized but exposed read-only, so the values
 * are fixed once the entry is constructed.
 */
using Fennelia.UtilityAI.Blackboard;
using UnityEngine;

namespace SongsOfConquest.Common.Ai.Battle {
[System.Serializable]
public class SelectedTroopRoleBlackboardObject : IBlackboardObject {
    [SerializeField] private int _troopId;
    public int TroopId => _troopId;

    [SerializeField] private int _troopTeamId;
    public int TroopTeamId => _troopTeamId;

    [SerializeField] private TroopRole _troopRole;
    public TroopRole TroopRole => _troopRole;

    [SerializeField] private int _roundOfDecision;
    public int RoundOfDecision => _roundOfDecision;

    public SelectedTroopRoleBlackboardObject(int troopId, int troopTeamId, TroopRole troopRole, int roundOfDecision) {
        _troopId = troopId;
        _troopTeamId = troopTeamId;
        _troopRole = troopRole;
        _roundOfDecision = roundOfDecision;
    }
}
}
