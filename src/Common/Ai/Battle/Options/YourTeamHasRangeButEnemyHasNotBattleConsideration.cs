/*
 * Scores 1 when the acting troop's team has at least one ranged troop and no troop from another
 * team is ranged; otherwise it scores 0. The score is passed to Evaluate with 1.0 as its last
 * argument. Troops on the acting team that are not ranged do not affect the result.
 */
using SongsOfConquest.Common.Ai.Battle;
using SongsOfConquest.Common.Battle;
using Fennelia.UtilityAI;

namespace SongsOfConquest.Common.Ai.Battle.Options
{
    public class YourTeamHasRangeButEnemyHasNotBattleConsideration : AbstractEditableConsideration<BattleDecisionInput>
    {
        protected override void AddConsideration(IAiOption<BattleDecisionInput> option, IAiPool aiPool, BattleOptionContext context2)
        {
            option.Consider("Your Team Has Ranged But Enemy Has Not", input => {
                var targetState = input.Targets.Get(context2.ActingTroop);
                bool foundOwnTeamIsRanged = false;
                bool foundAllTeamIsRanged = true;

                // Scans every troop. The first ranged troop from another team ends the scan,
                // because the score can only be 0 from then on.
                foreach (var troop in input.BattleFacade.Troops.All)
                {
                    if (troop.GetIsRanged())
                    {
                        if (troop.TeamId == context2.ActingTroop.TeamId) foundOwnTeamIsRanged = true;
                        else
                        {
                            foundAllTeamIsRanged = false;
                            break;
                        }
                    }
                }
                var score = foundOwnTeamIsRanged && foundAllTeamIsRanged ? 1f : 0f;
                
                return Evaluate(score, aiPool, 1.0f);
            });
        }
    }
}
