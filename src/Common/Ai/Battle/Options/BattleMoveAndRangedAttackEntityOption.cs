/*
 * Scores and carries out one AI choice for a ranged troop in battle: move to a chosen hex, then
 * fire at a map entity rather than a troop. Reinitialize takes a fresh move action and attack
 * action from the pool, both bound to the acting troop. The attack is aimed at the entity's
 * position at that moment. InitConsiderations registers scoring rules that read these fields, then
 * lets two providers add theirs through a shared context. Execute moves step by step and attacks
 * only if the troop reached the destination.
 */
using System;
using System.Linq;
using Fennelia.Pathfinding;
using SongsOfConquest.Common.Battle;
using Fennelia.UtilityAI;
using Fennelia.Utilities;
using SongsOfConquest.Common.Battle.Facade;
using SongsOfConquest.Common.Entities;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Ai.Battle.Options
{
    public class BattleMoveAndRangedAttackEntityOption : PoolableBattleOption, IReinitializable<IBattleTroopState, Vector2Int, IMapEntity, EditableConsiderationProvider, EditableConsiderationProvider>
    {
        [Inject] private Fennelia.Cartography.ICartographyConverter _converter;
        [Inject] private ICommonBattleFacade _battleFacade;

        private EditableConsiderationProvider _moveConsiderationProvider;
        private EditableConsiderationProvider _attackConsiderationProvider;

        private BattleMoveTroopAction _moveAction;
        private BattleAttackWithTroopAction _attackAction;

        private IBattleTroopState _actingTroop;
        private IMapEntity _targetEntity;

        public override bool CanExecute {
            get {
                // Only ranged troops qualify, and staying put defers entirely to the attack
                // action. Moving also needs the move to be possible and the troop able to shoot. A
                // ranged attack must also be possible from the destination, which is checked
                // through the injected converter and battle facade.
                if (!_actingTroop.GetIsRanged()) { return false; }
                if (_actingTroop.Position == _moveAction.TargetPosition) {
                    return _attackAction.CanExecute;
                }
                if (!_moveAction.CanExecute) { return false; }
                if (!_actingTroop.GetCanAttackRanged()) { return false; }
                if (!_actingTroop.CouldPerformRangedAttackIfAtPosition(_converter, _battleFacade, _moveAction.TargetPosition)) { return false; }
                return true;
            }
        }

        /// <summary>
        /// Argument order differs from the melee option: the destination comes before the target.
        /// </summary>
        public void Reinitialize(IBattleTroopState actingTroop, Vector2Int targetPosition, IMapEntity targetEntity, 
            EditableConsiderationProvider movementConsiderationProvider, EditableConsiderationProvider attackConsiderationProvider) {
            
            this._actingTroop = actingTroop;
            this._targetEntity = targetEntity;
            
            this._moveConsiderationProvider = movementConsiderationProvider;
            this._attackConsiderationProvider = attackConsiderationProvider;
            
            this._moveAction = AiPool.Action.Take<BattleMoveTroopAction>();
            this._moveAction.Reinitialize(this._actingTroop, targetPosition);
            
            this._attackAction = AiPool.Action.Take<BattleAttackWithTroopAction>();
            this._attackAction.Reinitialize(this._actingTroop, this._targetEntity.Position);
        }

        public override Async Execute() {
            var lastPosition = new Vector2Int(-1,-1);
            // The loop ends when the move can no longer run or a step leaves the troop where it
            // was, so a stalled move cannot loop forever.
            while ( _moveAction.CanExecute && _actingTroop.Position != lastPosition ) {
                lastPosition = _actingTroop.Position;
                _moveAction.Execute();
            }
            // The attack follows only on arrival, and the returned Async is already complete.
            if (_actingTroop.Position == _moveAction.TargetPosition && _attackAction.CanExecute ) {
                _attackAction.Execute();
            }
            
            return Async.MakePrecompleted();
        }

        protected override void InitConsiderations() {
            this.Consider("Base score", (input) => {
                var calculation = TakeCalculation();
                calculation.Score = input.Defines.Considerations.AttackEntity.BaseScore;
                return calculation;
            });
            
            this.Consider("Stay put", (input) => {
                // Applies only when not moving and the troop has taken no moves this turn.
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

                // Points in the path include the start, so a five-point path is four moves and
                // scores -0.04.
                var moves = moveTo.Length - 1;
                var calculation = TakeCalculation();
                calculation.Score = -(moves*0.01f);
                return calculation;
            });
            
            this.Consider("Elevation", (input) => {
                byte elevation = input.BattleFacade.Level.GetElevation(_moveAction.TargetPosition);
                // Being a byte, only zero elevation is skipped; elevation 2 adds 0.02.
                if (elevation <= 0) { return UtilityCalculation.Indifferent; }
                var calculation = TakeCalculation();
                calculation.Score = elevation*0.01f;
                return calculation;
            });
            
            this.Consider("Is siege defender", (input) => {
                // The first blackboard flag object matching the acting troop's team decides, and a
                // missing object counts as not defending.
                var data = base.Blackboard.GetObjects<IsSiegeDefenderBlackboardObject>().FirstOrDefault(o => o.TeamId == _actingTroop.TeamId);
                // A siege defender drops this option entirely rather than merely scoring it lower.
                if (data != null && data.IsSiegeDefender) {
                    return UtilityCalculation.ThrowAway;
                }
                return UtilityCalculation.Indifferent;
            });

            // Passes null for the target troop and the entity as target, so provider
            // considerations that read TargetMapEntity see it.
            var context = new BattleOptionContext(_actingTroop, null, _targetEntity, _moveAction.TargetPosition);
            _moveConsiderationProvider.Populate(this, AiPool, context);
            _attackConsiderationProvider.Populate(this, AiPool, context);
        }

        public override string Name {
            get { 
                if (_actingTroop.Position == _moveAction.TargetPosition) {
                    return $"Stay put with {PrettyDebug(_actingTroop)} at {_moveAction.TargetPosition} and range attack {PrettyDebug(_targetEntity)}";
                }
                return $"Move {PrettyDebug(_actingTroop)} to {_moveAction.TargetPosition} and range attack {PrettyDebug(_targetEntity)}";
            }
        }
        public override byte Icon => AiDebuggerIcon.rangedAttack;
        public override Vector2Int? Position => _moveAction.TargetPosition;
        public override int TeamId { get { return _actingTroop.TeamId; } }
    }
}
