/*
 * Adds a consideration that scores how many of the acting team's alive troops already attack the
 * same target, as a ratio passed to the IsAlreadySelectedScore curve.
 */
#nullable enable
using System.Linq;
using Fennelia.UtilityAI;
using UnityEngine;

namespace SongsOfConquest.Common.Ai.Battle.Options
{
    public class IsAlreadySelectedConsideration : AbstractEditableConsideration<BattleDecisionInput>
    {
        protected override void AddConsideration(IAiOption<BattleDecisionInput> option, IAiPool aiPool,
                                                 BattleOptionContext context)
        {
            option.Consider("Already selected", input =>
            {
                var aliveTroops =
                    input.BattleFacade.Troops.GetAliveTroopsForTeam(context.ActingTroop.TeamId);
                var numberAliveTroops = aliveTroops.Count();
                
                // Zero alive troops would divide by zero below, so the code logs an error and
                // stays neutral.
                if (numberAliveTroops < 1)
                {
                    UnityEngine.Debug.LogError($"Number of troops alive was less than 1 when calculating selected troops ratio. This is undefined and probably wrong");
                    return UtilityCalculation.Indifferent;
                }
                
                // For example, 2 attackers among 5 alive troops gives 0.4.
                var selectedRatio = input.GetAttackers(context.TargetTroop).Count() / (float)numberAliveTroops;
                
                return Evaluate(selectedRatio, aiPool,
                    input.Defines.Considerations.AttackTroop.IsAlreadySelectedScore);
            });
        }
    }
}
