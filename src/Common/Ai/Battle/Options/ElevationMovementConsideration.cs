/*
 * Rewards moving to tiles with elevation above zero, scaled by height up to 3. It first looks for
 * an enemy that can reach the destination within melee range plus movement and would deal positive
 * minimum melee damage to the acting troop. When such an enemy exists, non-aggressors are
 * indifferent to height. Without one, aggressors value height only when ranged and able to attack
 * some enemy from the destination. Melee troops get a flat bonus when an attackable enemy stands
 * lower.
 */
namespace SongsOfConquest.Common.Ai.Battle.Options
{
    using System.Linq;
    using Fennelia.Pathfinding;
    using SongsOfConquest.Common.Battle;
    using SongsOfConquest.Common.Battle.Facade;
    using UnityEngine;

    public class ElevationMovementConsideration : AbstractEditableConsideration<BattleDecisionInput>
    {
        protected override void AddConsideration(Fennelia.UtilityAI.IAiOption<BattleDecisionInput> option, IAiPool aiPool, BattleOptionContext context)
        {
            option.Consider("Elevated position", input =>
            {
                var targets = input.Targets.Get(context.ActingTroop);
                var elevation = input.BattleFacade.Level.GetElevation(context.MoveToPosition.Value);
                // Ground level or below is not elevated.
                if (elevation <= 0)
                {
                    return Fennelia.UtilityAI.UtilityCalculation.Indifferent;
                }
                
                var meleeEnemyTooCloseButItNeedsToAttackMe = false;
                foreach (var enemy in targets.AllEnemiesOf)
                {
                    var path = input.BattleFacade.Level.PointsInPath(
                        enemy, enemy.Position, context.MoveToPosition.Value);
                    if (path.GetIsValid())
                    {
                        var dist = path.Length - 1;
                        var range = enemy.Stats.MeleeAttack.Range.GetValue().max;
                        var move = enemy.Stats.Movement.GetValue();
                        // Example: melee range 1 and movement 5 reach a destination up to 6 path
                        // steps away.
                        if (dist <= range + move)
                        {
                            var attackPreview = input.BattleFacade.Troops.GetAttackPreview(
                                enemy,  context.ActingTroop, DamageType.Melee);
                            if (attackPreview.DamageRange.min > 0)
                            {
                                meleeEnemyTooCloseButItNeedsToAttackMe = true;
                                break;
                            }
                        }
                    }
                }

                var aggr = targets.AggressorData.IsAggressor;
                var isRanged = context.ActingTroop.GetIsRanged();
                // Threatened non-aggressors are indifferent, threatened aggressors are scored,
                // unthreatened aggressors are scored only if ranged with an attackable enemy, and
                // unthreatened non-aggressors are scored.
                if (meleeEnemyTooCloseButItNeedsToAttackMe)
                {
                    if (!aggr)
                    {
                        return Fennelia.UtilityAI.UtilityCalculation.Indifferent;
                    }
                }
                else if (aggr)
                {
                    if (!isRanged)
                    {
                        return Fennelia.UtilityAI.UtilityCalculation.Indifferent;
                    }

                    if (!input.BattleFacade.Level.AllAttackableEnemiesFromPosition(context.ActingTroop, context.MoveToPosition.Value).Any())
                    {
                        return Fennelia.UtilityAI.UtilityCalculation.Indifferent;
                    }
                }
                
                // Elevation 1 gives about 0.33, and 3 or more gives 1.
                var evalScore = Mathf.Clamp01(elevation / (float)3);
                var eval = Evaluate(evalScore, aiPool, input.Defines.Considerations.Movement.ElevationScore);
                if (!isRanged)
                {
                    foreach (var en in input.BattleFacade.Level.AllAttackableEnemiesFromPosition(context.ActingTroop, context.MoveToPosition.Value))
                    {
                        if (input.BattleFacade.Level.GetElevation(en.Position) < elevation)
                        {
                            // The bonus is added to the evaluated score once, however many lower
                            // enemies are attackable.
                            eval.Score += input.Defines.Considerations.Movement.ElevationScoreMeleeBonus;
                            break;
                        }
                    }
                }

                return eval;
            });
        }
    }
}
