/*
 * Keeps the battle AI blackboard in step with the server battle state and prunes its entries as
 * the battle moves on. Each add or remove on the blackboard is mirrored into the server state's
 * saved object list. When server setup finishes, the saved objects are reloaded into the
 * blackboard. Before either reasoner thinks, target choices are dropped if either troop in them is
 * dead or missing. A new turn discards the new troop's movement destination and the new team's
 * spell-casting flag, and battle end clears everything. Dispose undoes the subscriptions made in
 * Initialize and in BlackboardConfigure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fennelia.UtilityAI;
using Fennelia.UtilityAI.Blackboard;
using SongsOfConquest.Common.Ai.Battle;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Battle.Facade;
using SongsOfConquest.Server.Battle;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Ai.Battle {
public partial class AiBattleBlackboardObjectLifecycleKnowledgeSource : AbstractAiBlackboardObjectLifecycleKnowledgeSource, IInitializable, IDisposable {
    [Inject] private ICommonBattleFacade _battleFacade;
    [Inject] private IServerBattleFacade _serverBattleFacade;
    [Inject(Id="ai_commander_reasoner")] private IAiReasonerEvents _commanderReasoner;
    [Inject(Id="ai_battle_troop_reasoner")] private IAiReasonerEvents _troopReasoner;

    public void Initialize() {
        _battleFacade.Commands.OnNewTurn += HandleNewTurn;
        _battleFacade.Commands.OnNewRound += HandleNewRound;
        _battleFacade.Commands.OnBattleOver += HandleBattleOver;
        _commanderReasoner.OnThinkStart += HandleThinkStart;
        _troopReasoner.OnThinkStart += HandleThinkStart;
        _serverBattleFacade.OnSetup += HandleSetupDone;
    }

    public void Dispose() {
        _battleFacade.Commands.OnNewTurn -= HandleNewTurn;
        _battleFacade.Commands.OnNewRound -= HandleNewRound;
        _battleFacade.Commands.OnBattleOver -= HandleBattleOver;
        _commanderReasoner.OnThinkStart -= HandleThinkStart;
        _troopReasoner.OnThinkStart -= HandleThinkStart;
        _serverBattleFacade.OnSetup -= HandleSetupDone;
        
        Blackboard.OnObjectAdded -= HandleObjectAdded;
        Blackboard.OnObjectRemoved -= HandleObjectRemoved;
    }

    private void UnpackSavedObjectsToRuntime() {
        // The list is copied before Clear because Clear empties the saved list. Each AddObject
        // then raises HandleObjectAdded, which appends the object again, so the saved list ends up
        // holding the same objects it started with.
        var list = new List<IBlackboardObject>(_serverBattleFacade.State.Ai.BlackboardObjects);
        Clear();
        foreach (var o in list) {
            Blackboard.AddObject(o);
        }
    }

    protected override void BlackboardConfigure(IBlackboard blackboard) {
        blackboard.OnObjectAdded += HandleObjectAdded;
        blackboard.OnObjectRemoved += HandleObjectRemoved;
    }

    private void HandleThinkStart() {
        RemoveInvalidLongTermTargetObjects();
    }

    /// <summary>
    /// Drops each long-term target choice whose attacking troop or target troop is gone or dead,
    /// so no decision builds on a fight that can no longer happen.
    /// </summary>
    private void RemoveInvalidLongTermTargetObjects() {
        // ToList finishes the query before any removal, so objects are not removed while the
        // blackboard's collection is still being enumerated.
        Blackboard.GetObjects<SelectedTargetBlackboardObject>()
            .Where(o => !IsTroopAlive(o.AttackingTroopId) || !IsTroopAlive(o.TargetTroopId))
            .ToList()
            .ForEach(o => Blackboard.RemoveObject(o));
    }

    private bool IsTroopAlive(int troopId) {
        var troop = _battleFacade.Troops.Get(troopId);
        // An id that the facade does not resolve to a troop counts as not alive, so choices that
        // name such a troop are removed.
        return troop != null && troop.GetIsAlive();
    }

    private void HandleSetupDone() {
        UnpackSavedObjectsToRuntime();
    }

    private void HandleNewRound() {
        NewRoundTick();
    }

    private void HandleBattleOver(OnBattleOverPayload _) {
        Clear();
    }

    private void Clear() {
        MaintainedObjects.Clear();
        // The null-conditional lets Clear run when no blackboard is set. The saved list is also
        // cleared directly, so it is emptied in that case too.
        Blackboard?.RemoveAll();
        _serverBattleFacade.State.Ai.BlackboardObjects.Clear();
    }

    /// <summary>
    /// Removing these objects at the start of a turn makes the acting troop pick a new destination
    /// and lets its team reconsider casting.
    /// </summary>
    private void HandleNewTurn(OnNewTurnPayload payload) {
        Blackboard.GetObjects<SelectedMovementDestinationBlackboardObject>()
            .Where(o => o.TroopId == payload.NewTroopId)
            .ForEach(o => Blackboard.RemoveObject(o));
        Blackboard.GetObjects<IsDoneCastingSpellsBlackboardObject>()
            .Where(o => o.TeamId == payload.NewTeamId)
            .ForEach(o => Blackboard.RemoveObject(o));
    }

    private void HandleObjectAdded(BlackboardObjectsAddedPayload payload) {
        _serverBattleFacade.State.Ai.BlackboardObjects.Add(payload.AddedObject);
    }
    private void HandleObjectRemoved(BlackboardObjectsRemovedPayload payload) {
        _serverBattleFacade.State.Ai.BlackboardObjects.Remove(payload.RemovedObject);
    }
}
}
