/*
 * Rewards moves that bring an aggressive, non-Protector troop nearer to enemies when it cannot
 * attack any enemy from where it stands. It compares the smallest distance to any enemy from the
 * current position with the smallest from the destination. An enemy attackable from the
 * destination counts as distance 1, and the score is the relative reduction.
 */
namespace SongsOfConquest.Common.Ai.Battle.Options
{
    using SongsOfConquest.Common.Battle;
    using UnityEngine;

    public class DistanceToEnemiesMovementConsideration : AbstractEditableConsideration<BattleDecisionInput>
    {
        protected override void AddConsideration(Fennelia.UtilityAI.IAiOption<BattleDecisionInput> option, IAiPool aiPool, BattleOptionContext context)
        {
            option.Consider("Improved attack distance to enemy", input =>
            {
                var targets = input.Targets.Get(context.ActingTroop);
                // Troops with no aggressor data or low aggression are indifferent to closing in.
                if (targets.AggressorData == null || targets.AggressorData.LowAggression)
                    return Fennelia.UtilityAI.UtilityCalculation.Indifferent;

                if (targets.TroopRole == TroopRole.Protector)
                {
                    return Fennelia.UtilityAI.UtilityCalculation.Indifferent;
                }
                
                // The maximum of the ranged or melee range, matching the troop's attack kind.
                var attackRange = context.ActingTroop.GetIsRanged() ? context.ActingTroop.Stats.RangedAttack.Range.GetValue().max : context.ActingTroop.Stats.MeleeAttack.Range.GetValue().max;
                int dist = int.MaxValue;
                int distNew = int.MaxValue;
                foreach (var enemy in targets.AllEnemiesOf)
                {
                    var distEnemy = input.BattleFacade.Level.Distance(enemy.Position, context.ActingTroop.Position);
                    // If any enemy can already be attacked from the current position, moving gains
                    // nothing here.
                    if (distEnemy <= attackRange && input.BattleFacade.Troops.GetIsWithinAttackRange(
                        context.ActingTroop, 
                        enemy.Position, context.ActingTroop.GetIsRanged() ? DamageType.Ranged : DamageType.Melee))
                    {
                        return Fennelia.UtilityAI.UtilityCalculation.Indifferent;
                    }
                    if (distEnemy < dist)
                        dist = distEnemy;
                    
                    var distNewEnemy = input.BattleFacade.Level.Distance(enemy.Position, context.MoveToPosition.Value);
                    // The <= lets an enemy at the current best distance still get the attack
                    // check, which can lower it to 1.
                    if (distNewEnemy <= distNew)
                    {
                        if (distNewEnemy <= attackRange)
                        {
                            if (input.BattleFacade.Troops.GetIsWithinAttackRange(context.ActingTroop, context.MoveToPosition.Value, 
                                enemy.Position, context.ActingTroop.GetIsRanged() ? DamageType.Ranged : DamageType.Melee))
                            {
                                // An enemy attackable from the destination counts as distance 1,
                                // the best value.
                                distNewEnemy = 1;
                            }
                        }
                        
                        if (distNewEnemy < distNew)
                            distNew = distNewEnemy;
                    }
                }

                // The move does not bring any enemy closer.
                if (distNew >= dist)
                {
                    return Fennelia.UtilityAI.UtilityCalculation.Indifferent;
                }

                // Example: current nearest distance 5 and new distance 3 give 1 - 2/4 = 0.5; new
                // distance 1 gives 1.
                var newValue = Mathf.Clamp01(1 - ((distNew - 1) / (float)(dist - 1)));

                return Evaluate(newValue, aiPool, input.Defines.Considerations.Movement.DistanceToEnemiesScore);
            });
        }
    }
}
