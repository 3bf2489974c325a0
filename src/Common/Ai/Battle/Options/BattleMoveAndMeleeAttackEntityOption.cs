/*
 * Scores and carries out one AI battle choice: move a melee troop to a chosen tile, then
 * melee-attack a target entity from there, or attack in place when the troop already stands on
 * that tile. Reinitialize must run first. It stores the troop, target and consideration providers,
 * and takes a pooled move action and attack action that CanExecute, Execute, the considerations
 * and the debug properties all read. InitConsiderations adds five built-in scores, then lets both
 * supplied providers add theirs with one shared context. Execute steps the move action until it
 * stops or makes no progress, then attacks only if the troop reached the tile.
 */
using System;
using System.Linq;
using Zenject;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Entities;
using UnityEngine;
using Fennelia.Pathfinding;
using Fennelia.UtilityAI;
using Fennelia.Utilities;

namespace SongsOfConquest.Common.Ai.Battle.Options
{
    public class BattleMoveAndMeleeAttackEntityOption : PoolableBattleOption, IReinitializable<IBattleTroopState, IMapEntity, Vector2Int, EditableConsiderationProvider, EditableConsiderationProvider>
    {
        /// <summary>
        /// Injected by Zenject; CanExecute uses its level to check melee reach from the destination
        /// tile.
        /// </summary>
        [Inject]
        private ICommonBattleFacade _battleFacade;

        /// <summary>
        /// Supplied on each Reinitialize and asked in InitConsiderations to add considerations for
        /// the move part and the attack part.
        /// </summary>
        private EditableConsiderationProvider _moveConsiderationProvider;
        private EditableConsiderationProvider _attackConsiderationProvider;

        /// <summary>
        /// Both actions are taken from AiPool.Action on each Reinitialize. The move action's
        /// TargetPosition is the destination tile that every other member reads.
        /// </summary>
        private BattleMoveTroopAction _moveAction;
        private BattleAttackWithTroopAction _attackAction;

        private IBattleTroopState _actingTroop;
        private IMapEntity _targetEntity;

        public override bool CanExecute
        {
            get
            {
                // A troop that is not melee can never execute this option.
                if (!_actingTroop.GetIsMelee()) return false;

                // The troop is already on the tile, so no move is needed and only the attack's own
                // check decides; the move checks below are skipped.
                if (_actingTroop.Position == _moveAction.TargetPosition)
                {
                    return _attackAction.CanExecute;
                }

                // Otherwise the move must be possible, the troop must be able to melee, and the
                // level must confirm the target's position can be hit from the destination tile.
                if (!_moveAction.CanExecute) return false;
                if (!_actingTroop.GetCanAttackMelee()) return false;
                if (!_battleFacade.Level.CanMeleeFromPosition(_actingTroop, _moveAction.TargetPosition, _targetEntity.Position)) return false;
                return true;
            }
        }

        /// <summary>
        /// Resets this pooled option for a new troop, target and destination. The attack action is
        /// aimed at the target's position as it is at this call.
        /// </summary>
        public void Reinitialize(
            IBattleTroopState actingTroop,
            IMapEntity targetEntity,
            Vector2Int targetPosition,
            EditableConsiderationProvider movementConsiderationProvider,
            EditableConsiderationProvider attackConsiderationProvider)
        {
            _actingTroop = actingTroop;
            _targetEntity = targetEntity;

            _moveConsiderationProvider = movementConsiderationProvider;
            _attackConsiderationProvider = attackConsiderationProvider;

            _moveAction = AiPool.Action.Take<BattleMoveTroopAction>();
            _moveAction.Reinitialize(actingTroop, targetPosition);

            _attackAction = AiPool.Action.Take<BattleAttackWithTroopAction>();
            _attackAction.Reinitialize(_actingTroop, targetEntity.Position);
        }

        public override Async Execute()
        {
            // The sentinel (-1,-1) lets the first pass run whenever the move can execute. Later
            // passes stop once a step leaves the troop where it was, so a blocked move cannot loop
            // forever.
            for (var oldPosition = new Vector2Int(-1, -1); _moveAction.CanExecute && _actingTroop.Position != oldPosition;)
            {
                oldPosition = _actingTroop.Position;
                _moveAction.Execute();
            }

            // The attack happens only if the moves ended on the destination tile; a blocked or
            // partial move leaves the troop without attacking.
            if (_actingTroop.Position == _moveAction.TargetPosition && _attackAction.CanExecute)
            {
                _attackAction.Execute();
            }

            // All work is done synchronously, so an already-completed Async is returned.
            return Async.MakePrecompleted();
        }

        protected override void InitConsiderations()
        {
            // Every scoring of this option starts from the configured attack-entity base score.
            Consider("Base score", input =>
            {
                var calc = TakeCalculation();
                calc.Score = input.Defines.Considerations.AttackEntity.BaseScore;
                return calc;
            });

            Consider("Stay put", input =>
            {
                // This bonus applies only when the troop is already on the tile and has taken no
                // moves; otherwise it is indifferent.
                if (_actingTroop.Position != _moveAction.TargetPosition || _actingTroop.MovesTaken > 0) return UtilityCalculation.Indifferent;
                var calc = TakeCalculation();
                calc.Score = input.Defines.Considerations.Common.StayPutScore;
                return calc;
            });

            Consider("Distance to move", input =>
            {
                if (_moveAction.TargetPosition == _actingTroop.Position) return UtilityCalculation.Indifferent;
                var path = input.BattleFacade.Level.PointsInPath(_actingTroop, _actingTroop.Position, _moveAction.TargetPosition, BattlePathType.Default);
                if (!path.GetIsValid()) return UtilityCalculation.Indifferent;
                // Path length counts the start tile, so a path of 4 points means 3 steps and a
                // score of -0.03; longer moves cost more.
                int distance = path.Length - 1;
                var calc = TakeCalculation();
                calc.Score = -(distance * 0.01f);
                return calc;
            });

            Consider("Elevation", input =>
            {
                byte elevation = input.BattleFacade.Level.GetElevation(_moveAction.TargetPosition);
                // The elevation is a byte, so only 0 is indifferent; elevation 5 would add 0.05.
                if (elevation <= 0) return UtilityCalculation.Indifferent;
                var calc = TakeCalculation();
                calc.Score = elevation * 0.01f;
                return calc;
            });

            Consider("Is siege defender", input =>
            {
                // If the acting troop's team is a siege defender, the option is discarded. With no
                // blackboard entry for the team it stays indifferent.
                var siege = Blackboard.GetObjects<IsSiegeDefenderBlackboardObject>().FirstOrDefault(o => o.TeamId == _actingTroop.TeamId);
                if (siege is { IsSiegeDefender: true }) return UtilityCalculation.ThrowAway;

                return UtilityCalculation.Indifferent;
            });

            // One context holds the troop, the target entity and the destination tile, with the
            // second slot null; both providers share it.
            BattleOptionContext context = new BattleOptionContext(_actingTroop, null, _targetEntity, _moveAction.TargetPosition);
            _moveConsiderationProvider.Populate(this, AiPool, context);
            _attackConsiderationProvider.Populate(this, AiPool, context);
        }

        /// <summary>
        /// The debug name tells attacking in place apart from moving first, using the same position
        /// test as CanExecute.
        /// </summary>
        public override string Name => _actingTroop.Position == _moveAction.TargetPosition
            ? $"Stay put with {PrettyDebug(_actingTroop)} at {_moveAction.TargetPosition} and melee attack {PrettyDebug(_targetEntity)}"
            : $"Move {PrettyDebug(_actingTroop)} to {_moveAction.TargetPosition} and melee attack {PrettyDebug(_targetEntity)}";

        public override byte Icon => AiDebuggerIcon.meleeAttack;
        /// <summary>
        /// Reports the destination tile, not the troop's current position.
        /// </summary>
        public override Vector2Int? Position => _moveAction.TargetPosition;
        public override int TeamId => _actingTroop.TeamId;
    }
}
