/*
 * Scores and runs a combined option in which a ranged troop either stays where it is or moves to
 * one chosen tile and then shoots a chosen enemy troop. Reinitialize takes a pooled move action
 * and a pooled attack action and stores the troops and two consideration providers.
 * InitConsiderations reads those fields, so it must run after Reinitialize. Its own considerations
 * add a base score, a stay-put bonus, small distance and elevation adjustments and a push penalty,
 * and both providers add more against one shared context. CanExecute gates the option, and Execute
 * repeats the move until the troop stops advancing, then fires only from the exact target tile.
 */
#nullable enable
using System;
using System.Linq;
using Fennelia.Cartography;
using Fennelia.Pathfinding;
using Fennelia.Utilities;
using Fennelia.UtilityAI;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Battle.Facade;
using SongsOfConquest.Common.Map;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Ai.Battle.Options
{
    public class BattleMoveAndRangedAttackOption : PoolableBattleOption,
                                                   IReinitializable<IBattleTroopState, IBattleTroopState, Vector2Int, EditableConsiderationProvider, EditableConsiderationProvider>
    {
        [Inject] private ICartographyConverter _converter;
        [Inject] private ICommonBattleFacade _battleFacade;

        /// <summary>
        /// Both providers come from the caller and are used only to add their considerations to
        /// this option in InitConsiderations.
        /// </summary>
        private EditableConsiderationProvider _moveConsiderationProvider;
        private EditableConsiderationProvider _rangedAttackConsiderationProvider;
        private IBattleTroopState _actingTroop;
        private IBattleTroopState _targetTroop;

        /// <summary>
        /// Both actions are taken from AiPool in Reinitialize; the move action holds the
        /// destination that the considerations, Name and Position all read.
        /// </summary>
        private BattleMoveTroopAction _moveAction;
        private BattleAttackWithTroopAction _attackAction;

        public override bool CanExecute
        {
            get
            {
                // A troop that is not ranged at all rules the option out before either action is
                // asked.
                var canRangedAttack = _actingTroop.GetIsRanged();

                if (!canRangedAttack)
                {
                    return false;
                }

                // Stay put. Attack as far as can.
                if (_actingTroop.Position == _moveAction.TargetPosition)
                {
                    // Staying put needs no move, so only the attack action's own check decides.
                    return _attackAction.CanExecute;
                }

                var cantMove = !_moveAction.CanExecute;
                var wontBeJustRanged = !_actingTroop.GetCanAttackRanged();
                var cantRangedAtPosition = !_actingTroop.CouldPerformRangedAttackIfAtPosition(_converter, _battleFacade, _moveAction.TargetPosition);

                // Moving requires all three conditions: the move is possible, the troop can still
                // make a ranged attack now, and it could shoot from the destination tile. Any one
                // failing rejects the option.
                var canCombinedAction = !(cantMove || wontBeJustRanged || cantRangedAtPosition);

                return canCombinedAction;
            }
        }

        /// <summary>
        /// The attack action receives a copy of the tile the target stands on at this moment, not a
        /// link to the target troop itself.
        /// </summary>
        public void Reinitialize(IBattleTroopState actingTroop, IBattleTroopState targetTroop,
                                 Vector2Int moveTargetPosition,
                                 EditableConsiderationProvider movementConsiderationProvider,
                                 EditableConsiderationProvider attackConsiderationProvider)
        {
            _actingTroop = actingTroop;
            _targetTroop = targetTroop;
            _moveConsiderationProvider = movementConsiderationProvider;
            _rangedAttackConsiderationProvider = attackConsiderationProvider;

            _moveAction = AiPool.Action.Take<BattleMoveTroopAction>();
            _moveAction.Reinitialize(_actingTroop, moveTargetPosition);

            _attackAction = AiPool.Action.Take<BattleAttackWithTroopAction>();
            _attackAction.Reinitialize(_actingTroop, targetTroop.Position);
        }

        public override Async Execute()
        {
            /*
             * If a unit goes from east to north, but spends 6 movement to get there, and runs out of steps in the
             * northern direction, path finding changes the destination to the nearest possible tile that CAN be
             * pathed to. This means that it would leave us stranded further south of the attack opportunity,
             * meaning we have to approach from the south, which is a big waste of time.
             * 
             * So, while the unit has moves left, keep trying to path to the destination, so that it might rotate to the
             * east, and then continute pathing north until it can finally stay put and range attack.
             *
             * Note, that this might be wrong if 6 movement units can only approach from the south, but it's a start.
             */

            var lastPosition = new Vector2Int(-1, -1);

            // lastPosition starts at (-1, -1), so the first pass runs whenever the move can
            // execute and the troop is not on that tile. The loop ends once a move leaves the
            // troop where it was, e.g. a move from (2,3) to (4,3) followed by one that stays at
            // (4,3).
            while (_moveAction.CanExecute && _actingTroop.Position != lastPosition)
            {
                lastPosition = _actingTroop.Position;

                _moveAction.Execute();
            }

            // The attack happens only if the loop ended on the exact target tile; stopping short,
            // as the note above describes, skips the shot.
            if (_actingTroop.Position == _moveAction.TargetPosition && _attackAction.CanExecute)
            {
                _attackAction.Execute();
            }

            // Both actions have already been run by this point, so an already completed result is
            // returned.
            return Async.MakePrecompleted();
        }

        protected override void InitConsiderations()
        {
            // Every instance starts from the same base score defined for attacking a troop.
            Consider("Base score", input =>
            {
                var calculation = TakeCalculation();
                calculation.Score = input.Defines.Considerations.AttackTroop.BaseScore;
                return calculation;
            });

            Consider("Stay put", input =>
            {
                // The bonus applies only when the destination is the current tile and the troop
                // has taken no moves yet; otherwise this consideration is neutral.
                var noPointInBeingStationaryIfNotMovingOrIsAlreadyMoving =
                    _actingTroop.Position != _moveAction.TargetPosition || _actingTroop.MovesTaken > 0;

                if (noPointInBeingStationaryIfNotMovingOrIsAlreadyMoving)
                    return UtilityCalculation.Indifferent;

                var calculation = TakeCalculation();
                calculation.Score = input.Defines.Considerations.Common.StayPutScore;
                return calculation;
            });

            Consider("Distance to move", input =>
            {
                var wantsToStayPut = _moveAction.TargetPosition == _actingTroop.Position;

                if (wantsToStayPut)
                {
                    return UtilityCalculation.Indifferent;
                }

                // An invalid path makes the consideration neutral instead of penalising it.
                var path = input.BattleFacade.Level.PointsInPath(_actingTroop,
                                                                 _actingTroop.Position, _moveAction.TargetPosition);

                if (!path.GetIsValid())
                {
                    return UtilityCalculation.Indifferent;
                }

                // Each step costs 0.01: a path of 5 points gives a distance of 4 and a score of
                // -0.04, so nearer destinations score higher.
                var distanceToMove = path.Length - 1;

                var calculation = TakeCalculation();
                calculation.Score = -(distanceToMove * .01f);
                return calculation;
            });

            Consider("Elevation", input =>
            {
                var elevation = input.BattleFacade.Level.GetElevation(_moveAction.TargetPosition);
                // Only positive elevation adds score, at 0.01 per level, so elevation 3 gives
                // 0.03.
                if (elevation <= 0)
                    return UtilityCalculation.Indifferent;

                var calculation = TakeCalculation();
                calculation.Score = elevation * 0.01f;
                return calculation;
            });

            Consider("Enemy can be repelled", input =>
            {
                // Pushing is weighed only when the current commander's essence wallet is not
                // marked as always empty.
                var shouldWeEvaluate = !_battleFacade.Commanders.Current.EssenceWallet.AlwaysEmpty;
                if (!shouldWeEvaluate)
                    return UtilityCalculation.Indifferent;

                // Each pushable tile lowers the score by 0.01, so 2 tiles give -0.02; zero tiles
                // leaves the consideration neutral.
                var numberOfTilesThatCanBePushed = input
                    .CalcTilesToPush(_targetTroop, maxTilesToPush: 3).Count();

                if (numberOfTilesThatCanBePushed == 0)
                    return UtilityCalculation.Indifferent;

                var calculation = TakeCalculation();
                calculation.Score = -(numberOfTilesThatCanBePushed * .01f);
                return calculation;
            });

            // One context holding the move destination is shared by both providers, so the
            // movement and ranged-attack considerations judge the same tile and target.
            var moveContext = new BattleOptionContext(actingTroop: _actingTroop,
                                                      targetTroop: _targetTroop, targetMapEntity: null,
                                                      moveToPosition: _moveAction.TargetPosition);

            _moveConsiderationProvider.Populate(this, AiPool, moveContext);
            _rangedAttackConsiderationProvider.Populate(this, AiPool, moveContext);
        }

        public override string Name
        {
            get
            {
                // The label says "stay put" or "move" depending on whether the destination is the
                // current tile.
                var moveString = _actingTroop.Position == _moveAction.TargetPosition
                    ? $"Stay put with {PrettyDebug(_actingTroop)} at {_moveAction.TargetPosition}"
                    : $"Move {PrettyDebug(_actingTroop)} to {_moveAction.TargetPosition}";

                var attackOutcome = $"{moveString} and range attack {PrettyDebug(_targetTroop)}";

                return attackOutcome;
            }
        }

        public override byte Icon => AiDebuggerIcon.rangedAttack;

        /// <summary>
        /// The reported position is the destination, not the troop's current tile.
        /// </summary>
        public override Vector2Int? Position => _moveAction.TargetPosition;

        public override int TeamId => _actingTroop.TeamId;
    }
}
