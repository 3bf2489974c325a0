/*
 * Measures how much of the moving troop's stack health would be lost to enemies and map entities
 * along the path to the destination. Staying in place and a path with no damage are indifferent,
 * and a path that would destroy the whole stack is thrown away. Otherwise the lost fraction,
 * clamped to 0..1, is evaluated with the DamageDuringMovement score. For aggressors, map entity
 * damage is discounted before the fraction is taken.
 */
namespace SongsOfConquest.Common.Ai.Battle.Options
{
    using SongsOfConquest.Common.Battle;
    using UnityEngine;

    public class DamageDuringMovementConsideration : AbstractEditableConsideration<BattleDecisionInput>
    {
        protected override void AddConsideration(Fennelia.UtilityAI.IAiOption<BattleDecisionInput> option, IAiPool aiPool, BattleOptionContext context)
        {
            option.Consider("Damage taken on path",  (input) =>
            {
                var targets = input.Targets.Get(context.ActingTroop);

                // Without movement there is no path damage to weigh.
                if (context.MoveToPosition == context.ActingTroop.Position)
                {
                    return Fennelia.UtilityAI.UtilityCalculation.Indifferent;
                }
                
                var path = input.BattleFacade.Level.PointsInPath(context.ActingTroop, context.ActingTroop.Position, context.MoveToPosition.Value);
                var damage = input.CalcDamageFromEnemiesOnPath(context.ActingTroop, path);
                var mapEntityDamage = input.CalcDamageFromMapEntitiesOnPath(context.ActingTroop, path);
                var totalDamage = damage + mapEntityDamage;
                if (totalDamage <= 0)
                {
                    return Fennelia.UtilityAI.UtilityCalculation.Indifferent;
                }
                
                var percDamage = PercentageOfStackHealth(context.ActingTroop, totalDamage);
                // The lethal check uses the undiscounted total, so a fatal path is discarded even
                // for aggressors.
                if (percDamage >= 1f)
                {
                    return Fennelia.UtilityAI.UtilityCalculation.ThrowAway;
                }
                
                // Only map entity damage is discounted; damage from enemies always counts in full.
                if (mapEntityDamage > 0 && targets.AggressorData != null && targets.AggressorData.IsAggressor)
                {
                    mapEntityDamage = Mathf.RoundToInt((float)mapEntityDamage * CalcModifier(targets));
                    totalDamage = damage + mapEntityDamage;
                    percDamage = PercentageOfStackHealth(context.ActingTroop, totalDamage);
                }
          
                var points = Mathf.Clamp01(percDamage);
                return Evaluate(points, aiPool, input.Defines.Considerations.Movement.DamageDuringMovementScore);
            });
        }

        /// <summary>
        /// Returns 1, minus 0.5 for an aggressor, minus 0.25 more for HighAggression and 0.15 more
        /// for VeryHighAggression. An aggressor with both flags gets 0.1, so 30 map entity damage
        /// counts as 3.
        /// </summary>
        private float CalcModifier(BattleTargetDecisionInput.Data decisionInput)
        {
            float mul = 1f;
            if (decisionInput.AggressorData.IsAggressor)
            {
                mul -= .5f;
                if (decisionInput.AggressorData.HighAggression)
                    mul -= .25f;
                if (decisionInput.AggressorData.VeryHighAggression)
                    mul -= .15f;
            }
     
            return mul;
        }
    }
}
