/*
 * Turns battle queries into yes/no answers and into AiUtilityScore values for the AI's
 * considerations. Each helper asks the battle facade about attack range, predicted damage or
 * nearby tiles. Predicted damage comes from CalculateDamage. Several helpers pass a ratio through
 * an easing curve and clamp the result into a score. Overloads that take no attack position use
 * the attacker's current position.
 */
using System.Linq;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Entities;
using UnityEngine;
using static Fennelia.Utilities.Curves;
using Fennelia.UtilityAI;

namespace SongsOfConquest.Common.Ai.Battle.Options
{
    public class BattleUtilityHelpers
    {
        private const float _glassCannonThreshold = 2f;
        private ICommonBattleFacade _battleFacade;

        public BattleUtilityHelpers(ICommonBattleFacade battleFacade)
        {
            _battleFacade = battleFacade;
        }

        /// <summary>
        /// Returns exactly 1 when the defender's tile is within range for the given damage type,
        /// and 0 otherwise.
        /// </summary>
        public AiUtilityScore IsWithinAttackRange(IBattleTroopState attackingTroop, IBattleTroopState defendingTroop, DamageType damageType)
        {
            return AiUtilityScore.Clamped(_battleFacade.Troops.GetIsWithinAttackRange(attackingTroop, defendingTroop.Position, damageType) ? 1f : 0f);
        }
        
        public AiUtilityScore IsWithinAttackRange(IBattleTroopState attackingTroop, IMapEntity attackableMapEntity, DamageType damageType)
        {
            return AiUtilityScore.Clamped(_battleFacade.Troops.GetIsWithinAttackRange(attackingTroop, attackableMapEntity.Position, damageType) ? 1f : 0f);
        }

        public bool WillAttackKillAll(IBattleTroopState attackingTroop, IBattleTroopState defendingTroop)
        {
            return WillAttackKillAll(attackingTroop, attackingTroop.Position, defendingTroop);
        }

        public bool WillAttackKillAll(IBattleTroopState attackingTroop, Vector2Int attackPosition, IBattleTroopState defendingTroop)
        {
            // True only when the predicted stack size after the attack is zero; killing part of
            // the stack returns false.
            return _battleFacade.Troops.CalculateDamage(attackingTroop, attackPosition, defendingTroop).SizeAfter == 0;
        }

        public AiUtilityScore WillAttackKillAll(IBattleTroopState attackingTroop, IMapEntity attackableMapEntity)
        {
            return WillAttackKillAll(attackingTroop, attackingTroop.Position, attackableMapEntity);
        }
        
        public AiUtilityScore WillAttackKillAll(IBattleTroopState attackingTroop, Vector2Int attackPosition, IMapEntity attackableMapEntity)
        {
            return AiUtilityScore.Clamped(_battleFacade.Troops.CalculateDamage(attackingTroop, attackPosition, attackableMapEntity).SizeAfter == 0 ? 1f : 0f);
        }

        public AiUtilityScore IsDefenderRanged(IBattleTroopState defendingTroop)
        {
            // This helper builds the score with the constructor rather than Clamped, but the value
            // is always either 0 or 1.
            return new AiUtilityScore(defendingTroop.GetIsRanged() ? 1f : 0f);
        }

        public AiUtilityScore IsDefenderBlockingFriendlyRangedTroop(IBattleTroopState defendingTroop)
        {
            var defenderRangePoints = _battleFacade.Level.PointsWithinRange(defendingTroop.Position, 1);
            // Counts every ally of the current troop standing within one tile of the defender,
            // whatever that ally's attack type.
            var amountOfRangedClosebyAllies = _battleFacade.Troops.GetAllAlliesOf(_battleFacade.Troops.Current).Count(x => defenderRangePoints.Contains(x.Position.ToInt2()));
            // The count is divided by 3, so the ratio reaches 1 at three allies. One or two allies
            // give a partial score on the sine curve.
            return AiUtilityScore.Clamped(SineEaseInOut.Evaluate(amountOfRangedClosebyAllies / 3f));
        }
        
        public AiUtilityScore IsMapEntityBlockingEnemyTroop(IMapEntity attackableMapEntity)
        {
            var entityRangePoints = _battleFacade.Level.PointsWithinRange(attackableMapEntity.Position, 1);
            // Uses the same pattern, but counts enemies of the current troop's team standing
            // within one tile of the map entity.
            var amountOfClosebyEnemies = _battleFacade.Troops.GetAllEnemiesOf(_battleFacade.Troops.Current.TeamId).Count(x => entityRangePoints.Contains(x.Position.ToInt2()));
            return AiUtilityScore.Clamped(SineEaseInOut.Evaluate(amountOfClosebyEnemies / 3f));
        }

        public bool IsMapEntityInTroopPath(IMapEntity attackableMapEntity, IBattleTroopState troop)
        {
            // Reach is taken as every tile within MovesLeft of the troop, as returned by
            // PointsWithinRange.
            var troopMoveReach = _battleFacade.Level.PointsWithinRange(troop.Position, troop.MovesLeft);
            return troopMoveReach.Contains(attackableMapEntity.Position.ToInt2());
        }

        public AiUtilityScore UnitsKilledInPercent(IBattleTroopState attackingTroop, IBattleTroopState defendingTroop)
        {
            return UnitsKilledInPercent(attackingTroop, attackingTroop.Position, defendingTroop);
        }
        
        public AiUtilityScore UnitsKilledInPercent(IBattleTroopState attackingTroop, Vector2Int attackPosition, IBattleTroopState defendingTroop)
        {
            // The float cast prevents integer division. Example: 5 predicted kills from a stack of
            // 20 give 0.25 before the cubic curve is applied.
            var unitsKilled = (float)_battleFacade.Troops.CalculateDamage(attackingTroop, attackPosition, defendingTroop).Kills / defendingTroop.Stats.Size;
            return AiUtilityScore.Clamped(CubicEaseInOut.Evaluate(unitsKilled));
        }

        public AiUtilityScore HealthLeftInPercent(IBattleTroopState attackingTroop, IMapEntity attackableEntity)
        {
            return HealthLeftInPercent(attackingTroop, attackingTroop.Position, attackableEntity);
        }

        public AiUtilityScore HealthLeftInPercent(IBattleTroopState attackingTroop, Vector2Int attackPosition, IMapEntity attackableEntity)
        {
            // Divides predicted health after the hit by maximum health. Example: 30 left of 120
            // gives 0.25, so a lower score means the entity is closer to destruction.
            var healthInPercent = (float)_battleFacade.Troops.CalculateDamage(attackingTroop, attackPosition, attackableEntity).HealthAfter /
                                  attackableEntity.GetComponent<IHealthComponent>().MaxHealth.GetValue();
            return AiUtilityScore.Clamped(CubicEaseInOut.Evaluate(healthInPercent));
        }

        public bool IsDamaged(IMapEntity attackableEntity)
        {
            // True once the entity has lost any health at all.
            return attackableEntity.GetComponent<IHealthComponent>().HealthLost > 0;
        }
    }
}
