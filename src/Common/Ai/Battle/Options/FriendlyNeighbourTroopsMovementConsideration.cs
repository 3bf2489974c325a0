/*
 * Rewards moving next to allies when the destination is under melee threat. An enemy is a threat
 * if its path to the destination fits within its melee range plus movement and its attack preview
 * shows positive minimum damage. Unless the acting troop has low aggression, enemies already
 * beside a traversable ally are ignored. When threatened, each adjacent ally other than the troop
 * itself adds points by attack kind, normalised by MaxPoints.
 */
namespace SongsOfConquest.Common.Ai.Battle.Options
{
    using Fennelia.Pathfinding;
    using SongsOfConquest.Common.Battle;
    using UnityEngine;
    using int2 = Unity.Mathematics.int2;
    
    public class FriendlyNeighbourTroopsMovementConsideration : AbstractEditableConsideration<BattleDecisionInput>
    {
        /// <summary>
        /// Example: three melee neighbours give 6 points and full value; two ranged ones give 3, or
        /// 0.5.
        /// </summary>
        private const float PointsForMeleeUnit = 2f;
        private const float PointsForRangedUnit =  1.5f;
        private const float MaxPoints = 6f;

        protected override void AddConsideration(Fennelia.UtilityAI.IAiOption<BattleDecisionInput> option, IAiPool aiPool, BattleOptionContext context)
        {
            option.Consider("Friendly neighbour troops", input =>
            {
                var targets = input.Targets.Get(context.ActingTroop);

                // Missing aggressor data counts as not low aggression, so engaged enemies are
                // skipped.
                bool lowAggression = targets.AggressorData != null && targets.AggressorData.LowAggression;

                var haveToBeDefensive = false;
                foreach (var enemy in targets.AllEnemiesOf)
                {
                    var path = input.BattleFacade.Level.PointsInPath(
                        enemy, enemy.Position, context.MoveToPosition.Value);
                    if (path.GetIsValid())
                    {
                        var dist = path.Length - 1;
                        var range = enemy.Stats.MeleeAttack.Range.GetValue().max;
                        var move = enemy.Stats.Movement.GetValue();
                        if (dist <= range + move)
                        {
                            if (!lowAggression)//здесь мы учитываем только Traversable тиммейтов. 
                            {
                                bool haveTraversableAlly = false;
                                foreach (var troop1 in targets.AllAlliesOf)
                                {
                                    if (input.BattleFacade.Level.AreTraversableNeighbors(enemy.Position, troop1.Position))
                                    {
                                        haveTraversableAlly = true;
                                        break;
                                    }
                                }

                                // An enemy already beside a traversable ally is treated as engaged
                                // and is not a threat here.
                                if (haveTraversableAlly)
                                {
                                    continue;
                                }
                            }
                            var attackPreview = input.BattleFacade.Troops.GetAttackPreview(
                                enemy,  context.ActingTroop, DamageType.Melee, true);
                            if (attackPreview.DamageRange.min > 0)
                            {
                                haveToBeDefensive = true;
                                break;
                            }
                        }
                    }
                }

                if (!haveToBeDefensive)
                    return Fennelia.UtilityAI.UtilityCalculation.Indifferent;
                
                float points = 0;
                foreach (var point in input.Converter.NeighbouringPoints(context.MoveToPosition.Value.ToInt2()))
                {
                    var unit = input.BattleFacade.Troops.GetAtPoint(
                        input.BattleFacade.Teams.Current.Id, point.ToVector2Int());
                    // Empty tiles, enemies and the acting troop itself add nothing.
                    if (unit == null || unit.TeamId != context.ActingTroop.TeamId || unit.Id == context.ActingTroop.Id)
                        continue;

                    if (unit.GetIsRanged())
                    {
                        points += PointsForRangedUnit;
                    }
                    else
                    {
                        points += PointsForMeleeUnit;
                    }
                }

                // A threatened destination with no allied neighbours is indifferent.
                if (points <= 0)
                    return Fennelia.UtilityAI.UtilityCalculation.Indifferent;

                var newValue = Mathf.Clamp01(points / MaxPoints);
                
                return Evaluate(newValue, aiPool, input.Defines.Considerations.Movement.FriendlyNeighbourTroopsScore);
            });
        }
    }
}
