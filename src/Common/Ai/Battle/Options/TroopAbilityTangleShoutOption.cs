/*
 * Scores the AI option of using Tangle Shout by counting two gains in a radius-2 circle around the
 * troop. The first is enemies whose movement would drop to zero or below after the movement
 * penalty. The second is queue entries of other-team troops that follow each enemy in that circle
 * this round and keep initiative above the enemy's initiative plus the penalty. Too few gains
 * discard the option; larger totals pick a higher ability score tier.
 */
using System.Linq;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Battle.Facade;
using Fennelia.UtilityAI;
using UnityEngine;

namespace SongsOfConquest.Common.Ai.Battle.Options
{
    public class TroopAbilityTangleShoutOption : AbstractTroopAbilityOption
    {
        /// <summary>
        /// Both penalties are added to enemy stats in the estimates below.
        /// </summary>
        private const int _initiativePenalty = -10;
        private const int _movementPenalty = -2;

        public TroopAbilityTangleShoutOption(ICommonBattleFacade battleFacade,
            ICommonBattleCommandsFacade commandsFacade,
            ITroopAbilityUtility abilityUtility) : base(battleFacade, commandsFacade, abilityUtility)
        {
        }

        protected override TroopAbilityType Ability => TroopAbilityType.TangleShout;
        protected override bool UsePositionConsiderations => true;
        protected override bool UseTargetPosition => false;

        public override bool AlwaysGood => false;

        protected override void InitAbilityConsiderations()
        {
            Consider("(Tangle Shout) Use ability", input =>
            {
                // Troops larger than one tile never use this option.
                if (Troop.Stats.Size > 1) return UtilityCalculation.ThrowAway;

                // The same point set is used for the adjacent count and for the queue check.
                var points = BattleFacade.Level.PointsInCircle(Troop.Position, 2f);
                int adjacentTargets = 0;
                foreach (var point in points)
                {
                    var troopAtPoint = BattleFacade.Troops.GetAtPoint(Troop.TeamId, point.ToVector2Int());
                    if (troopAtPoint == null) continue;
                    // An enemy with movement 2 or less counts as an adjacent target, since 2 +
                    // (-2) ≤ 0.
                    if (troopAtPoint.TeamId != Troop.TeamId &&
                        troopAtPoint.Stats.Movement.GetValue() + _movementPenalty <= 0) ++adjacentTargets;
                }

                // The first queue entry's round marks the current round; both loops stop at the
                // first entry whose round differs.
                var round = BattleFacade.Queue[0].Round;
                int enemiesHelped = 0;
                for (int i = 0; i < BattleFacade.Queue.Count; i++)
                {
                    var queuedTroop = BattleFacade.Queue[i];
                    if (queuedTroop.Round != round) break;
                    var troop = BattleFacade.Troops.Get(queuedTroop.Id);

                    // Only enemies of this troop standing inside the circle are considered.
                    if (troop.TeamId == Troop.TeamId) continue;
                    if (!points.Contains(troop.Position.ToInt2())) continue;

                    for (int j = i + 1; j < BattleFacade.Queue.Count; j++)
                    {
                        var nextQueuedTroop = BattleFacade.Queue[j];
                        if (nextQueuedTroop.Round != round) break;
                        var nextTroop = BattleFacade.Troops.Get(nextQueuedTroop.Id);

                        if (nextTroop.TeamId == troop.TeamId) continue;
                        // Counting for this enemy stops at the first other-team troop whose
                        // initiative is at most the enemy's minus 10. For example, an enemy at 15
                        // stops at a troop with initiative 5 or less.
                        if (nextTroop.Stats.Initiative.GetValue() <= troop.Stats.Initiative.GetValue() + _initiativePenalty) break;

                        ++enemiesHelped;
                    }
                }

                var total = adjacentTargets + enemiesHelped;
                // The option needs at least 2 adjacent targets or 3 counted queue entries,
                // whatever the total.
                if (adjacentTargets < 2 && enemiesHelped < 3) return UtilityCalculation.ThrowAway;

                var result = AbilityAverageScore;
                // A total of 6 or more gives the max score, 4 to 5 the high score, and anything
                // else the average. For example, 2 adjacent plus 1 queued gives 3 and the average
                // score.
                if (total >= 6)
                {
                    result = AbilityMaxScore;
                }
                else if (total >= 4)
                {
                    result = AbilityHighScore;
                }

                var calc = TakeCalculation();
                calc.Score = result * input.Defines.Considerations.Ability.TangleShoutScore;
                return calc;
            });
        }
    }
}
