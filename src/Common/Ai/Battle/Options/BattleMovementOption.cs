/*
 * A pooled battle AI option that moves one troop to a target hex, or holds it in place.
 * Reinitialize must run first: it stores the troop and the consideration provider and takes a move
 * action from the pool, and InitConsiderations reads all three. The score combines a fixed base
 * score from the defines with the provider's movement considerations. CanExecute and Execute defer
 * to the move action.
 */
using Fennelia.Utilities;
using SongsOfConquest.Common.Battle;
using UnityEngine;

namespace SongsOfConquest.Common.Ai.Battle.Options
{
    /// <summary>
    /// Option that only moves a troop to a hex, without attacking; its own hex holds its position.
    /// </summary>
    public class BattleMovementOption : PoolableBattleOption, IReinitializable<IBattleTroopState, Vector2Int, EditableConsiderationProvider>
    {
        private EditableConsiderationProvider _moveConsiderationProvider;

        private BattleMoveTroopAction _moveAction;

        private IBattleTroopState _actingTroop;

        public override bool CanExecute => _moveAction.CanExecute;

        public override Async Execute()
        {
            return _moveAction.Execute();
        }

        protected override void InitConsiderations()
        {
            this.Consider("Base score", (input) =>
            {
                var calculation = TakeCalculation();
                // The base score comes straight from the movement defines and does not depend on
                // the destination.
                calculation.Score = input.Defines.Considerations.Movement.BaseScore;
                return calculation;
            });

            // The context has no target; the movement considerations judge the destination hex.
            var context = new BattleOptionContext(_actingTroop, null, null, _moveAction.TargetPosition);
            _moveConsiderationProvider.Populate(this, AiPool, context);
        }

        /// <summary>
        /// Takes a fresh move action from the pool.
        /// </summary>
        public void Reinitialize(IBattleTroopState actingTroop, Vector2Int moveTargetPosition, EditableConsiderationProvider movementConsiderationProvider)
        {
            _actingTroop = actingTroop;
            _moveConsiderationProvider = movementConsiderationProvider;

            // Each Reinitialize takes a new action from the pool rather than reusing the one held
            // before.
            _moveAction = AiPool.Action.Take<BattleMoveTroopAction>();
            _moveAction.Reinitialize(_actingTroop, moveTargetPosition);
        }

        public override string Name
        {
            get
            {
                // A target equal to the troop's current hex means staying put, so the option is
                // named as a hold.
                if (_actingTroop.Position == _moveAction.TargetPosition)
                {
                    return $"Hold {PrettyDebug(_actingTroop)} at {_moveAction.TargetPosition}";
                }

                return $"Move {PrettyDebug(_actingTroop)} to {_moveAction.TargetPosition}";
            }
        }

        public override byte Icon => AiDebuggerIcon.movement;

        /// <summary>
        /// The option reports the destination hex, not the troop's current one.
        /// </summary>
        public override Vector2Int? Position => _moveAction.TargetPosition;

        public override int TeamId => _actingTroop.TeamId;
    }
}
