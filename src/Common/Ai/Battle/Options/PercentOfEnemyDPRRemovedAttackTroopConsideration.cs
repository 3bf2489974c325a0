/*
 * Adds a consideration that scores an attack by the share of all enemy damage per round it would
 * remove. The total enemy output is summed first. The attack is then previewed as ranged if the
 * troop could shoot from the move tile and reach the target, otherwise as melee if the target is
 * in melee reach, and otherwise not at all. Removed damage is the estimated stack kills times the
 * target's average damage, plus kills on enemies caught by a splash from the acting troop's
 * bacteria.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Linq;
using Fennelia.UtilityAI;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Battle.Facade;
using UnityEngine;

namespace SongsOfConquest.Common.Ai.Battle.Options
{
    public class PercentOfEnemyDPRRemovedAttackTroopConsideration : AbstractEditableConsideration<BattleDecisionInput>
    {
        protected override void AddConsideration(IAiOption<BattleDecisionInput> option, IAiPool aiPool, BattleOptionContext context)
        {
            option.Consider("Percent of enemy DPR removed", input =>
            {
                // Each enemy adds its maximum damage times its size, e.g. 10 × 5 plus 4 × 20 gives
                // 130.
                var damagePerRoundOfEnemies = input.Targets.Get(context.ActingTroop).AllEnemiesOf
                    .Sum(enemyOf => enemyOf.Stats.Damage.GetValue().max * enemyOf.Stats.Size);

                // With no enemy damage the ratio has no meaning, and this check also avoids
                // dividing by zero below.
                if (damagePerRoundOfEnemies <= 0)
                {
                    return UtilityCalculation.Indifferent;
                }

                var targetTroop = context.TargetTroop;
                AttackPreview? targetAttackPreview = null;

                if (context.ActingTroop.CouldPerformRangedAttackIfAtPosition(input.Converter, input.BattleFacade,
                        context.MoveToPosition.Value) && BattleCalculator.GetIsWithinRange(context.ActingTroop,
                        context.MoveToPosition.Value,
                        targetTroop.Position, DamageType.Ranged, input.BattleFacade.Level))
                {
                    // Deadly range and having moved are passed as forced values, so the preview
                    // reflects the move tile rather than the troop's current tile.
                    var isWithinDeadlyRange = input.BattleFacade.Troops.GetIsWithinDeadlyRange(context.ActingTroop,
                        context.MoveToPosition.Value, context.TargetTroop.Position, DamageType.Ranged);

                    var simulateHasMoved = context.ActingTroop.Position != context.MoveToPosition.Value;
                    
                    targetAttackPreview = input.BattleFacade.Troops.GetAttackPreview(context.ActingTroop, 
                                                         context.TargetTroop, 
                                                         DamageType.Ranged,
                                                         forceIsWithinDeadlyRange: isWithinDeadlyRange,
                                                         forceHasMoved: simulateHasMoved);
                    
                }
                else if (BattleCalculator.GetIsWithinRange(context.ActingTroop, context.MoveToPosition.Value, targetTroop.Position, DamageType.Melee, 
                             input.BattleFacade.Level))
                {
                    // The melee preview is made without forced values.
                    targetAttackPreview = input.BattleFacade.Troops.GetAttackPreview(context.ActingTroop, 
                        context.TargetTroop, 
                        DamageType.Melee);
                }

                var damageRemoved = 0f;
                if (targetAttackPreview != null)
                {
                    // Kills are computed with fractions from the target's current health, max
                    // health and size against the preview's average damage, so partial stacks
                    // count.
                    var stackKills = BattleCalculator.CalculateStackKillsWithFractions(context.TargetTroop.CurrentHealth,
                        context.TargetTroop.Stats.MaxHealth.GetValue(),
                        context.TargetTroop.Stats.Size,
                        targetAttackPreview.DamageRange.average);
                    var damageRemovedByAttack = stackKills * targetTroop.Stats.Damage.GetValue().average;
            
                    damageRemoved += damageRemovedByAttack;
                    // Splash extras use the damage type of whichever preview was chosen.
                    damageRemoved += GetDamageRemovedByExtraAttacks(targetAttackPreview.DamageType, input, context);
                }
                
                // If neither range was reached or nothing would be removed, the consideration
                // stays neutral.
                if (damageRemoved <= 0)
                {
                    return UtilityCalculation.Indifferent;
                }

                // For example, 26 removed out of 130 gives 0.2, clamped to 0..1.
                var y = Mathf.Clamp01(damageRemoved / damagePerRoundOfEnemies);

                var evaluate = Evaluate(y, aiPool,
                                        input.Defines.Considerations.AttackTroop.PercentOfEnemyDPRRemovedScore);

                return evaluate;
            });
        }

        /// <summary>
        /// Returns 0 when no bacteria on the acting troop adds extra attacks for this damage type.
        /// Otherwise it sums average kills times average damage over the enemy troops on the
        /// splashed tiles that can be attacked.
        /// </summary>
        private int GetDamageRemovedByExtraAttacks(DamageType originalAttackDamageType, BattleDecisionInput input, BattleOptionContext context)
        {
            var bacteriaWithSplash = context.ActingTroop.Bacterias.FirstOrDefault(br => CanCauseExtraAttacks(br.BacteriaType, originalAttackDamageType));
            if (bacteriaWithSplash == null)
                return 0;

            IEnumerable<Vector2Int> splashedPositions = bacteriaWithSplash.BacteriaType switch
            {
                BacteriaTypes.FLAMING_SKELETON =>
                    BattleAttackUtilities.GetFlameSplashPositions(context.MoveToPosition.Value,
                        context.TargetTroop.Position,
                        input.BattleFacade.Level),
                BacteriaTypes.SKELETON_RAIDER => BattleAttackUtilities.GetSweepSplashPositions(
                    context.MoveToPosition.Value,
                    context.TargetTroop.Position),
                BacteriaTypes.SKELETON_ARCHER => BattleAttackUtilities.GetBarrageSplashPositions(
                    context.TargetTroop.Position),
                _ => throw new ArgumentOutOfRangeException()
            };
            
            // Compares the current tile with the nullable move position; the flag feeds each
            // splash preview, which also forces deadly range off.
            var simulateHasMoved = context.ActingTroop.Position != context.MoveToPosition;
            
            var damageRemoved = splashedPositions
                .Select(position => input.BattleFacade.Troops.GetAtPoint(input.BattleFacade.Teams.Current.Id,
                    position))
                .Where(troop => troop != null && troop.TeamId != context.ActingTroop.TeamId && troop.GetCanBeAttacked())
                .Sum(enemy =>
                {
                    var possibleHit = input.BattleFacade.Troops.GetAttackPreview(context.ActingTroop, enemy,
                        originalAttackDamageType, 
                        forceIsWithinDeadlyRange: false,
                        forceHasMoved: simulateHasMoved);
                    
                    return possibleHit.KillRange.average * enemy.Stats.Damage.GetValue().average;
                });

            return damageRemoved;
        }

        /// <summary>
        /// Melee extras come from FLAMING_SKELETON or SKELETON_RAIDER and ranged extras from
        /// SKELETON_ARCHER; other pairs add nothing.
        /// </summary>
        private bool CanCauseExtraAttacks(BacteriaTypes type, DamageType damageType)
        {
            var flamingAttackFollowUpAttacks = damageType == DamageType.Melee && (type == BacteriaTypes.FLAMING_SKELETON || type == BacteriaTypes.SKELETON_RAIDER);
            var barrageHitsAdjacentUnits = damageType == DamageType.Ranged && type == BacteriaTypes.SKELETON_ARCHER;

            var canExecute = flamingAttackFollowUpAttacks || barrageHitsAdjacentUnits;
            return canExecute;
        }
    }
}
