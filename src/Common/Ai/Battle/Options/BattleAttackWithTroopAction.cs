/*
 * Pooled battle action that attacks a tile with one troop; CanExecute and Execute both pass the
 * stored troop id and position to the battle command facade.
 */
using Fennelia.Utilities;
using SongsOfConquest.Common.Battle;
using Zenject;

namespace SongsOfConquest.Common.Ai.Battle.Options {
    public class BattleAttackWithTroopAction : Action.AbstractPoolableBattleAction, IReinitializable<IBattleTroopState, UnityEngine.Vector2Int> {
        IBattleTroopState _attackingTroop;
        UnityEngine.Vector2Int _targetPosition;

        [Inject] ICommonBattleFacade _battleFacade;

        public override bool CanExecute => _battleFacade.Commands.CanAttack(_attackingTroop.Id, _targetPosition);

        public override Async Execute() {
            _battleFacade.Commands.Attack(_attackingTroop.Id, _targetPosition);
            return Async.MakePrecompleted();
        }

        public void Reinitialize(IBattleTroopState attackingTroop, UnityEngine.Vector2Int targetPosition) {
            _attackingTroop = attackingTroop;
            _targetPosition = targetPosition;
        }

        /// <summary>
        /// Clears the troop and target before the action goes back to the pool, so Reinitialize
        /// must run before the next use.
        /// </summary>
        public override void Reset() {
            _attackingTroop = null;
            _targetPosition = default;
        }
    }
}
