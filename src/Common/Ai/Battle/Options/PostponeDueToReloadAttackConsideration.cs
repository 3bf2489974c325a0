/*
 * Adds a consideration for ranged troops with the NORELOAD bacteria that favours postponing a weak
 * shot taken from outside deadly range. It stays neutral when the troop is staying put with full
 * movement, when the target is within deadly range, or when the average kills would wipe out the
 * target. Otherwise the share of the target killed sets the score.
 */
#nullable enable
using System.Linq;
using Fennelia.UtilityAI;
using SongsOfConquest.Common.Battle;
using UnityEngine;

namespace SongsOfConquest.Common.Ai.Battle.Options
{
    public class PostponeDueToReloadAttackConsideration : AbstractEditableConsideration<BattleDecisionInput>
    {
        protected override void AddConsideration(IAiOption<BattleDecisionInput> option, IAiPool aiPool,
                                                 BattleOptionContext context)
        {
            option.Consider("Postpone due to reload", input =>
            {
                if (context.ActingTroop.GetIsRanged() == false)
                {
                    return UtilityCalculation.Indifferent;
                }

                var noReloadBacteria = context.ActingTroop.Bacterias.Any(x => x.BacteriaType == BacteriaTypes.NORELOAD);

                if (noReloadBacteria == false)
                {
                    return UtilityCalculation.Indifferent;
                }

                // Staying put with no movement spent counts as already attacking, so no
                // postponement is weighed.
                var alreadyAttacking = context.MoveToPosition.HasValue &&
                                       context.MoveToPosition.GetValueOrDefault() == context.ActingTroop.Position &&
                                       context.ActingTroop.MovesLeft ==
                                       context.ActingTroop.Stats.Movement.GetValue();

                if (alreadyAttacking)
                {
                    return UtilityCalculation.Indifferent;
                }
                
                // Without a move position, the current tile is used.
                var isWithinDeadlyRange = input.BattleFacade.Troops.GetIsWithinDeadlyRange(context.ActingTroop,
                    context.MoveToPosition ?? context.ActingTroop.Position,
                    context.TargetTroop.Position,
                    DamageType.Ranged);

                if (isWithinDeadlyRange)
                {
                    return UtilityCalculation.Indifferent;
                }

                // The preview assumes the troop has moved.
                var attackPreview = input.BattleFacade.Troops.GetAttackPreview(context.ActingTroop, 
                    context.TargetTroop,
                    DamageType.Ranged,
                    forceHasMoved: true,
                    forceIsWithinDeadlyRange: isWithinDeadlyRange);
                
                var potentialTargetSize = context.TargetTroop.Stats.Size;

                if (potentialTargetSize < 1)
                {
                    UnityEngine.Debug.LogError($"Potential target size was less than 1 when calculating precise damage output. This is undefined and probably wrong");
                    return UtilityCalculation.Indifferent;
                }
                
                // This is the share of the target's units killed on average, e.g. 3 of 10 gives
                // 0.3.
                var percentKilled = (float)attackPreview.KillRange.average / potentialTargetSize;

                if (percentKilled >= 1)
                    return UtilityCalculation.Indifferent;
                
                // Add a little sweetener to 0
                var toEvaluate = 1f - (percentKilled < 0.5f ? 0 : percentKilled);

                // Kills below half give 1, the full postponement weight; from half upward the
                // value is 1 minus the share, so 0.7 gives 0.3.
                return Evaluate(toEvaluate, aiPool, input.Defines.Considerations.AttackTroop.PostponeDueToReload);
            });
        }
    }
}
