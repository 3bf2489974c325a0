/*
 * Serves as the pooled base for options that move a troop to a destination tile and then use its
 * ability. Reinitialize binds the troop and consideration asset and takes a move action from the
 * pool. Subclasses name the ability and add their own considerations, and set TargetPosition when
 * UseTargetPosition is true. InitConsiderations always scores a base value and, if
 * UsePositionConsiderations is set, also scores staying put, path length, elevation and the
 * asset's considerations. Execute moves the troop first when needed and then issues the ability
 * command.
 */
using System.Collections.Generic;
using System.Linq;
using Fennelia.Utilities;
using Fennelia.UtilityAI;
using ModestTree;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Battle.Facade;
using SongsOfConquest.Common.Map;
using Fennelia.Cartography;
using Fennelia.Pathfinding;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Ai.Battle.Options {
    public abstract class AbstractTroopAbilityOption : PoolableBattleOption, IReinitializable<IBattleTroopState, Vector2Int, EditableConsiderationProvider> {
        protected const float AbilityMaxScore = 1f;
        protected const float AbilityHighScore = 0.75f;
        protected const float AbilityAverageScore = 0.5f;
        protected const float AbilityLowScore = 0.25f;
        protected const float AbilityMinScore = 0.1f;

        [Inject] ICommonBattleFacade _battleFacade;
        [Inject] ICartographyConverter _converter;

        protected abstract TroopAbilityType Ability { get; }
        protected abstract bool UsePositionConsiderations { get; }
        protected abstract bool UseTargetPosition { get; }

        readonly ICommonBattleCommandsFacade CommandsFacade;
        protected readonly ITroopAbilityUtility AbilityUtility;
        protected readonly ICommonBattleFacade BattleFacade;
        protected IBattleTroopState Troop;
        protected BattleMoveTroopAction MoveAction;
        protected Vector2Int? TargetPosition;

        EditableConsiderationProvider _considerationProvider;

        public override int InitialPoolCount => 1;

        /// <summary>
        /// Requirements are checked at the move destination instead of the troop's current tile,
        /// because the ability will be used from there.
        /// </summary>
        public sealed override bool CanExecute {
            get {
                if (MoveAction.TargetPosition != Troop.Position && !MoveAction.CanExecute) {
                    return false; // Should not try to move it there
                }
                // Once the troop has attacked, no ability option is offered.
                if (Troop.AttacksMade > 0) {
                    return false; // This will count as an attack
                }
                if (UseTargetPosition) {
                    if (!AbilityUtility.IsValidForAbility(Troop, MoveAction.TargetPosition)) {
                        return false;
                    }
                } else {
                    if (!AbilityUtility.GetDoesMeetRequirementsForAbility(Troop, MoveAction.TargetPosition, AbilityUtility.GetAbilityDefinition(Troop.Id))) {
                        return false;
                    }
                }
                return true;
            }
        }

        public abstract bool AlwaysGood { get; }

        protected abstract void InitAbilityConsiderations();

        protected AbstractTroopAbilityOption(ICommonBattleFacade battleFacade, ICommonBattleCommandsFacade commandsFacade, ITroopAbilityUtility abilityUtility) {
            BattleFacade = battleFacade;
            CommandsFacade = commandsFacade;
            AbilityUtility = abilityUtility;
        }

        /// <summary>
        /// TargetPosition is cleared on every reuse from the pool, so a subclass that targets a
        /// tile must set it again after this call, or the assertion in Execute fails.
        /// </summary>
        public void Reinitialize(IBattleTroopState troop, Vector2Int moveToPosition, EditableConsiderationProvider considerationProvider) {
            Troop = troop;
            _considerationProvider = considerationProvider;
            MoveAction = AiPool.Action.Take<BattleMoveTroopAction>();
            MoveAction.Reinitialize(troop, moveToPosition);
            TargetPosition = null;
        }

        protected override void InitConsiderations() {
            Consider("Base score", input => {
                UtilityCalculation basicScoreCalc = TakeCalculation(40);
                basicScoreCalc.Score = (float) input.Defines.Considerations.Ability.BaseScore;
                return basicScoreCalc;
            });

            if (UsePositionConsiderations) {
                // Adds the stay-put score only when the destination is the current tile and the
                // troop has not moved this turn.
                Consider("Stay put", input => {
                    if (Troop.Position != MoveAction.TargetPosition || Troop.MovesTaken > 0) {
                        return UtilityCalculation.Indifferent;
                    }
                    UtilityCalculation stayPutCalc = TakeCalculation(40);
                    stayPutCalc.Score = (float) input.Defines.Considerations.Common.StayPutScore;
                    return stayPutCalc;
                });

                Consider("Distance to move", input => {
                    if (MoveAction.TargetPosition == Troop.Position) {
                        return UtilityCalculation.Indifferent;
                    }
                    PathNode[] path = input.BattleFacade.Level.PointsInPath(Troop, Troop.Position, MoveAction.TargetPosition);
                    if (!path.GetIsValid()) {
                        return UtilityCalculation.Indifferent;
                    }
                    // The path includes the starting tile, so a 5-node path means 4 steps and a
                    // score of -0.04.
                    int pathLength = path.Length - 1;
                    UtilityCalculation moveDistanceCalc = TakeCalculation(40);
                    moveDistanceCalc.Score = -(pathLength * 0.01f);
                    return moveDistanceCalc;
                });

                Consider("Elevation", input => {
                    // Every elevation level at the destination adds 0.01, so elevation 3 scores
                    // 0.03; flat ground at 0 is indifferent.
                    byte elevation = input.BattleFacade.Level.GetElevation(MoveAction.TargetPosition);
                    if (elevation <= 0) {
                        return UtilityCalculation.Indifferent;
                    }
                    UtilityCalculation elevationCalc = TakeCalculation(40);
                    elevationCalc.Score = elevation * 0.01f;
                    return elevationCalc;
                });

                // The asset's considerations see the troop and its destination, with the two
                // middle context fields left null.
                _considerationProvider.Populate(this, AiPool, new BattleOptionContext(Troop, null, null, MoveAction.TargetPosition));
            }

            InitAbilityConsiderations();
        }

        public override Async Execute() {
            // Executes the move only when the troop has to move and the move is allowed. The
            // ability command is then sent whatever the move's result.
            if (MoveAction.TargetPosition != Troop.Position && MoveAction.CanExecute) {
                MoveAction.Execute();
            }

            Assert.That(TargetPosition.HasValue == UseTargetPosition, "Incorrect use of target position for ability!");
            CommandsFacade.UseTroopAbility(Troop.Id, TargetPosition);
            return Async.MakePrecompleted();
        }

        /// <summary>
        /// Finds same-team troops next to the move destination, not the current tile, leaving out
        /// the acting troop itself. The lookup takes the current team's id.
        /// </summary>
        protected IEnumerable<IBattleTroopState> GetFriendlyNeighbours() {
            return _converter.NeighbouringPoints(MoveAction.TargetPosition.ToInt2())
                .Select(np => _battleFacade.Troops.GetAtPoint(_battleFacade.Teams.Current.Id, np.ToVector2Int()))
                .Where(t => t != null && t.Id != Troop.Id && t.TeamId == Troop.TeamId);
        }

        public override string Name => $"Use ability {Ability} at {MoveAction.TargetPosition}";
        public override byte Icon => (byte) IconType.Arrow;
        /// <summary>
        /// Options are ordered by ability, with each ability type getting its own slot from 100
        /// upward.
        /// </summary>
        public override int Sorting => 100 + (int)Ability;
        public override int TeamId => Troop.TeamId;
        public override Vector2Int? Position => MoveAction.TargetPosition;
    }
}
