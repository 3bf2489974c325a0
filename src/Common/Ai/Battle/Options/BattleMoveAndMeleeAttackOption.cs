/*
 * Scores and carries out one AI choice for a battle turn: move a melee troop to a chosen hex, then
 * melee attack an enemy troop from there. Reinitialize fills the pooled option with the acting
 * troop, the target troop, the destination and two consideration providers. It also takes a fresh
 * move action and attack action, both bound to the acting troop. InitConsiderations registers this
 * option's own scoring rules and then lets both providers add theirs, all reading the same fields.
 * CanExecute gates the option, and Execute steps the troop along and strikes only if it arrived.
 */
using System;
using System.Linq;
using Fennelia.Pathfinding;
using SongsOfConquest.Common.Battle;
using Fennelia.UtilityAI;
using Fennelia.Utilities;
using SongsOfConquest.Common.Battle.Facade;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Ai.Battle.Options
{
    public class BattleMoveAndMeleeAttackOption : PoolableBattleOption, IReinitializable<IBattleTroopState, IBattleTroopState, Vector2Int, EditableConsiderationProvider, EditableConsiderationProvider>
    {
        [Inject] private ICommonBattleFacade _battleFacade;

        private EditableConsiderationProvider _moveConsiderationProvider;
        private EditableConsiderationProvider _meleeAttackconsiderationProvider;
        
        private BattleMoveTroopAction _moveAction;
        private BattleAttackWithTroopAction _attackAction;

        private IBattleTroopState _actingTroop;
        private IBattleTroopState _targetTroop;

        /// <summary>
        /// When the destination is the troop's current hex, the option is a pure attack and only
        /// the attack action is asked. Otherwise the move must be possible, the troop must be able
        /// to melee, and the level must allow a melee strike from the destination onto the target's
        /// current hex.
        /// </summary>
        public override bool CanExecute {
            get {
                if (!_actingTroop.GetIsMelee()) { return false; }
                if (_actingTroop.Position == _moveAction.TargetPosition) {
                    return _attackAction.CanExecute;
                }
                if (!_moveAction.CanExecute) { return false; }
                if (!_actingTroop.GetCanAttackMelee()) { return false; }
                if (!_battleFacade.Level.CanMeleeFromPosition(_actingTroop, _moveAction.TargetPosition, _targetTroop.Position)) { return false; }
                return true;
            }
        }
        public override Async Execute() {
            // Seeded with (-1,-1) so the first pass runs for a troop at any other hex.
            var lastPosition = new Vector2Int(-1,-1);
            // Each Execute may advance the troop only part way, so the loop repeats. It stops when
            // the move can no longer run or a step leaves the position unchanged, so a move that
            // makes no progress cannot spin forever.
            while ( _moveAction.CanExecute && _actingTroop.Position != lastPosition ) {
                lastPosition = _actingTroop.Position;
                _moveAction.Execute();
            }
            // A move that stopped short leaves the troop away from the destination, and then no
            // attack is made.
            if (_actingTroop.Position == _moveAction.TargetPosition && _attackAction.CanExecute ) {
                _attackAction.Execute();
            }
            
            // All work is done synchronously, so an already completed Async is returned.
            return Async.MakePrecompleted();
        }

        protected override void InitConsiderations() {
            this.Consider("Base score", (input) => {
                var calculation = TakeCalculation();
                calculation.Score = input.Defines.Considerations.AttackTroop.BaseScore;
                return calculation;
            });
            
            this.Consider("Stay put", (input) => {
                // Rewards standing still only when the destination is the current hex and the
                // troop has taken no moves this turn.
                if (_actingTroop.Position != _moveAction.TargetPosition || _actingTroop.MovesTaken > 0) {
                    return UtilityCalculation.Indifferent;
                }
                var calculation = TakeCalculation();
                calculation.Score = input.Defines.Considerations.Common.StayPutScore;
                return calculation;
            });
            
            this.Consider("Distance to move", (input) => {
                if (_moveAction.TargetPosition == _actingTroop.Position) {
                    return UtilityCalculation.Indifferent;
                }
                var moveTo = input.BattleFacade.Level.PointsInPath(_actingTroop, _actingTroop.Position, _moveAction.TargetPosition);
                if (!moveTo.GetIsValid())
                    return UtilityCalculation.Indifferent;

                // The path includes the starting hex, so four points mean three moves and a score
                // of -0.03. A path that is not valid adds nothing.
                var moves = moveTo.Length - 1;
                var calculation = TakeCalculation();
                calculation.Score = -(moves*0.01f);
                return calculation;
            });
            
            this.Consider("Elevation", (input) => {
                byte elevation = input.BattleFacade.Level.GetElevation(_moveAction.TargetPosition);
                // Elevation is a byte, so only zero is skipped; height 3 adds 0.03, slightly
                // preferring higher ground.
                if (elevation <= 0) { return UtilityCalculation.Indifferent; }
                var calculation = TakeCalculation();
                calculation.Score = elevation*0.01f;
                return calculation;
            });
            
            this.Consider("Enemy can be repelled", (input) => {
                // Skipped when the current commander's essence wallet is marked always empty.
                if (_battleFacade.Commanders.Current.EssenceWallet.AlwaysEmpty) return UtilityCalculation.Indifferent;
                
                // Each counted tile costs 0.01, so two tiles give -0.02.
                var movesToPush = input.CalcTilesToPush(_targetTroop, 3).Count();
                if (movesToPush == 0) {
                    return UtilityCalculation.Indifferent;
                }
                var calculation = TakeCalculation();
                calculation.Score = -(movesToPush*0.01f);
                return calculation;
            });

            // Built from the fields set by Reinitialize, so that must run first. The entity slot
            // is null because this option targets a troop.
            var context = new BattleOptionContext(_actingTroop, _targetTroop, null, _moveAction.TargetPosition);
            _moveConsiderationProvider.Populate(this, AiPool, context);
            _meleeAttackconsiderationProvider.Populate(this, AiPool, context);
        }

        /// <summary>
        /// Vector2Int is a struct, so the attack hex is the target troop's position at this moment
        /// and does not follow the troop if it later moves.
        /// </summary>
        public void Reinitialize(IBattleTroopState actingTroop, IBattleTroopState targetTroop, Vector2Int moveTargetPosition, EditableConsiderationProvider movementConsiderationProvider, EditableConsiderationProvider attackConsiderationProvider) {
            this._actingTroop = actingTroop;
            this._targetTroop = targetTroop;
            
            this._moveConsiderationProvider = movementConsiderationProvider;
            this._meleeAttackconsiderationProvider = attackConsiderationProvider;
            
            this._moveAction = AiPool.Action.Take<BattleMoveTroopAction>();
            this._moveAction.Reinitialize(this._actingTroop, moveTargetPosition);
            
            this._attackAction = AiPool.Action.Take<BattleAttackWithTroopAction>();
            this._attackAction.Reinitialize(this._actingTroop, this._targetTroop.Position);
        }

        /// <summary>
        /// Debug label that reads "Stay put" exactly when CanExecute takes its attack-only branch.
        /// </summary>
        public override string Name {
            get { 
                if (_actingTroop.Position == _moveAction.TargetPosition) {
                    return $"Stay put with {PrettyDebug(_actingTroop)} at {_moveAction.TargetPosition} and melee attack {PrettyDebug(_targetTroop)}";
                }
                return $"Move {PrettyDebug(_actingTroop)} to {_moveAction.TargetPosition} and melee attack {PrettyDebug(_targetTroop)}";
            }
        }
        public override byte Icon => AiDebuggerIcon.meleeAttack;
        public override Vector2Int? Position => _moveAction.TargetPosition;
        public override int TeamId { get { return _actingTroop.TeamId; } }
    }
}
