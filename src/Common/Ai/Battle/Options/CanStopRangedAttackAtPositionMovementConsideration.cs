/*
 * Scores a move by counting adjacent enemy ranged troops that have no ally of the acting troop on
 * a traversable neighbouring tile, so moving there would engage an unpressured shooter. Each such
 * neighbour adds one point, and the count is divided by three before evaluation.
 */
namespace SongsOfConquest.Common.Ai.Battle.Options
{
    using SongsOfConquest.Common.Bacterias;
    using SongsOfConquest.Common.Battle;
    using Unity.Mathematics;
    using System.Linq;
    using UnityEngine;
    using int2 = Unity.Mathematics.int2;

    public class CanStopRangedAttackAtPositionMovementConsideration : AbstractEditableConsideration<BattleDecisionInput>
    {
        protected override void AddConsideration(Fennelia.UtilityAI.IAiOption<BattleDecisionInput> option, IAiPool aiPool, BattleOptionContext context)
        {
            option.Consider("Can stop ranged attackers", (input) =>
            {
                // Ally positions are collected once as int2 so they can be compared directly with
                // neighbour points.
                var teammatePositions =
                    input.BattleFacade.Troops.GetAllAlliesOf(context.ActingTroop).Select(t => t.Position.ToInt2())
                        .ToArray();
                int points = 0;
                foreach (var neighbourPoint in input.Converter.NeighbouringPoints(context.MoveToPosition.Value.ToInt2()).ToArray())
                {
                    // A neighbour across a non-traversable elevation change cannot be engaged from
                    // the destination and is ignored.
                    if (!input.BattleFacade.Level.IsTraversableElevation(context.MoveToPosition.Value,
                            neighbourPoint.ToVector2Int()))
                        continue;
                    var nearEnemy = input.BattleFacade.Troops.GetAtPoint(input.BattleFacade.Teams.Current.Id, neighbourPoint.ToVector2Int());
                    // Only enemy ranged troops count; empty tiles and allied or melee occupants
                    // are skipped.
                    if (nearEnemy == null || nearEnemy.TeamId == context.ActingTroop.TeamId || !nearEnemy.GetIsRanged())
                        continue;

                    // Troops carrying a TooFarAway bacteria earn no point.
                    if (nearEnemy.Bacterias.Any(x => x.BacteriaType == BacteriaTypes.TooFarAway))
                    {
                        continue;
                    }
                    
                    bool haveInRangeFriend = false;
                    // A shooter that already has an ally on a traversable neighbouring tile earns
                    // no point.
                    foreach (var neighbour in input.Converter.NeighbouringPoints(neighbourPoint).ToArray())
                    {
                        if (!teammatePositions.Contains(neighbour) 
                            || !input.BattleFacade.Level.IsTraversableElevation(neighbourPoint.ToVector2Int(), neighbour.ToVector2Int()))
                            continue;

                        haveInRangeFriend = true;
                        break;
                    }

                    if (haveInRangeFriend)
                    {
                        continue;
                    }

                    points++;
                }

                if (points <= 0)
                    return Fennelia.UtilityAI.UtilityCalculation.Indifferent;
                
                // One uncovered shooter gives 1/3 and three give 1.
                return Evaluate(points / 3f, aiPool, input.Defines.Considerations.Movement.CanStopRangedAttackAtPositionScore);
            });
        }
    }
}
