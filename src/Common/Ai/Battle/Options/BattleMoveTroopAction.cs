/*
 * Pooled battle action that moves one troop to a tile. Before sending the move command, Execute
 * records the destination on the shared blackboard. CanExecute reads those records back and
 * refuses once the troop stands on a destination recorded for it.
 */
using Fennelia.Utilities;
using SongsOfConquest.Common.Battle;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Ai.Battle.Options {
    public class BattleMoveTroopAction : Action.AbstractPoolableBattleAction, IReinitializable<IBattleTroopState, Vector2Int> {
        [Inject] ICommonBattleFacade _battleFacade;

        IBattleTroopState _movingTroop;

        /// <summary>
        /// Both the command facade and the blackboard check must pass; the blackboard check ignores
        /// the current TargetPosition.
        /// </summary>
        public override bool CanExecute => _battleFacade.Commands.CanMove(_movingTroop.Id, TargetPosition) && !IsAlreadyAtDestination(_movingTroop);

        public Vector2Int TargetPosition { get; private set; }

        public override Async Execute() {
            Blackboard.AddObject(new SelectedMovementDestinationBlackboardObject(_movingTroop.Id, TargetPosition));
            _battleFacade.Commands.Move(_movingTroop.Id, TargetPosition);
            return Async.MakePrecompleted();
        }

        public void Reinitialize(IBattleTroopState movingTroop, Vector2Int targetPosition) {
            _movingTroop = movingTroop;
            TargetPosition = targetPosition;
        }

        public override void Reset() {
            _movingTroop = null;
            TargetPosition = default;
        }

        /// <summary>
        /// Returns true when any destination recorded for this troop equals its current tile, even
        /// if that record came from an earlier move.
        /// </summary>
        bool IsAlreadyAtDestination(IBattleTroopState troop) {
            foreach (SelectedMovementDestinationBlackboardObject movementBO in Blackboard.GetObjects<SelectedMovementDestinationBlackboardObject>()) {
                if (movementBO.TroopId == troop.Id && movementBO.Position == troop.Position) {
                    return true;
                }
            }
            return false;
        }
    }
}
