/*
 * Adds a long-term target-selection consideration based on the tile distance from the acting troop
 * to its target. The distance is capped at the default map width and then divided by that width,
 * so being half the width away gives 0.5. The normalised value is then scored through Evaluate
 * using the configured DistanceToTargetScore setting.
 */
using SongsOfConquest.Common.Ai.Battle;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Constants;
using UnityEngine;
using Fennelia.UtilityAI;

namespace SongsOfConquest.Common.Ai.Battle.Options
{
    public class DistanceToTargetLongTermConsideration : AbstractEditableConsideration<BattleDecisionInput>
    {
        protected override void AddConsideration(IAiOption<BattleDecisionInput> option, IAiPool aiPool, BattleOptionContext context)
        {
            option.Consider("Distance to target", input => {
                var distanceToTarget = input.BattleFacade.Level.Distance(context.ActingTroop.Position, context.TargetTroop.Position);

                // Any distance at or beyond the default map width gives the maximum value of 1.
                float distanceToTargetClampZeroToOne = Mathf.Clamp01((float)Mathf.Clamp(distanceToTarget, 0, Constants.Battle.DEFAULT_MAP_SIZE.x) / Constants.Battle.DEFAULT_MAP_SIZE.x);

                return Evaluate(distanceToTargetClampZeroToOne, aiPool, input.Defines.Considerations.LongTerm.TargetSelection.DistanceToTargetScore);
            });
        }
    }
}
