/*
 * Scores a candidate move for a melee troop by how well its destination shields nearby ranged
 * allies from melee enemies. For each ranged ally it looks for an enemy that can threaten that
 * ally. The enemy must also be reachable from the destination and damageable by the acting troop,
 * and not already covered by another melee ally. Among those it picks the one with the shortest
 * path to the ally. Points come from that enemy's path crossing or passing beside the destination,
 * doubled when it could strike this turn. The sum is normalised by MaxPoints and then scaled down
 * by aggression and troop role.
 */
namespace SongsOfConquest.Common.Ai.Battle.Options
{
    using Fennelia.Pathfinding;
    using SongsOfConquest.Common.Battle;
    using System.Linq;
    using Unity.Mathematics;
    using UnityEngine;

    using int2 = Unity.Mathematics.int2;
    using int3 = Unity.Mathematics.int3;
    
    public class CanProtectRangedTroopsMovementConsideration : AbstractEditableConsideration<BattleDecisionInput>
    {
        /// <summary>
        /// Doubles an ally's points when the chosen enemy could damage it this turn;
        /// CalculatePointsFromPath also uses it as the bonus for a path that crosses the
        /// destination itself.
        /// </summary>
        private const float ThreatenedMultiplier = 2f;
        /// <summary>
        /// protectSum is divided by this and clamped, so 8 or more points give full value.
        /// </summary>
        private const float MaxPoints = 8;
        private const int MaxProtectionDistance = 2;
        
        protected override void AddConsideration(Fennelia.UtilityAI.IAiOption<BattleDecisionInput> option, IAiPool aiPool, BattleOptionContext context)
        {
            option.Consider("Can protect ranged troops", (input) =>
            {
                // Ranged troops are never scored as protectors.
                if (context.ActingTroop.GetIsRanged())
                    return Fennelia.UtilityAI.UtilityCalculation.Indifferent;
                
                var targets = input.Targets.Get(context.ActingTroop);
                if (targets.AggressorData != null && targets.AggressorData.HighAggression)
                    return Fennelia.UtilityAI.UtilityCalculation.Indifferent;

                // Protectors count threats from enemies up to twice their movement away: with
                // melee range 1 and movement 4, a protector considers enemies within 9 path steps
                // and other roles within 5.
                var thrMultiplier = targets.TroopRole == TroopRole.Protector ? MaxProtectionDistance : 1;

                float protectSum = 0;
                // Computed once and reused by CalculatePointsFromPath for every ranged ally.
                var neighbourPoints = input.Converter.NeighbouringPoints(context.MoveToPosition.Value.ToInt2()).ToArray();

                // Where is deferred, so these filters run again each time the sequences are
                // enumerated in the loops below.
                var teamTroops = targets.AllAlliesOf.Where(x => !x.GetIsRanged());
                var enemyTroops = targets.AllEnemiesOf.Where(x => !x.GetIsRanged());
                
                // Each ranged ally contributes the points of at most one enemy.
                foreach (var rangedTroop in targets.AllAlliesOf.Where(x => x.GetIsRanged()))
                {
                    if (input.BattleFacade.Level.Distance(context.MoveToPosition.Value, rangedTroop.Position) > MaxProtectionDistance)
                        continue;
                    
                    // Path length minus one is the step count; the troop must reach the ally from
                    // the destination in at most two steps, and an invalid path skips the ally.
                    var notBlockedPath = input.BattleFacade.Level.PointsInPath(
                        context.ActingTroop, context.MoveToPosition.Value, rangedTroop.Position, BattlePathType.Static);
                    
                    if (!notBlockedPath.GetIsValid() || notBlockedPath.Length - 1 > MaxProtectionDistance)
                    {
                        continue;
                    }

                    IBattleTroopState bestCandidate = null;
                    int bestDistance = int.MaxValue;
                    PathNode[] bestPath = null;
                    int bestRange = 0;
                    int bestMove = 0;
                    foreach (var enemy in enemyTroops)
                    {
                        // Once an enemy is a traversable neighbour of the ranged ally, the scan of
                        // further enemies stops, but a candidate accepted earlier still counts.
                        if (input.BattleFacade.Level.AreTraversableNeighbors(enemy.Position, rangedTroop.Position))
                        {
                            break;
                        }
                        // Only enemies the ranged ally would hit with a ranged attack from where
                        // it stands are considered.
                        if (input.BattleFacade.Troops.GetDamageType(rangedTroop, rangedTroop.Position, enemy) != DamageType.Ranged)
                        {
                            continue;
                        }
                        var attackPreview = input.BattleFacade.Troops.GetAttackPreview(
                            context.ActingTroop, enemy, DamageType.Melee);
                        if (attackPreview.DamageRange.min <= 0)
                        {
                            continue; //can't attack
                        }
                        
                        var path = input.BattleFacade.Level.PointsInPath(
                            enemy, enemy.Position, rangedTroop.Position, BattlePathType.Default);
                        
                        if (!path.GetIsValid())
                            continue;
                        
                        var dist = path.Length - 1;
                        var range = enemy.Stats.MeleeAttack.Range.GetValue().max;
                        var move = enemy.Stats.Movement.GetValue();
                        // Example: an enemy with range 1 and movement 4 is dropped when its path
                        // to the ally is longer than 5 steps, or longer than 9 steps when the
                        // acting troop is a Protector.
                        if (dist > range + move * thrMultiplier)
                        {
                            continue; //too far
                        }
                        
                        var notBlockedPath2 = input.BattleFacade.Level.PointsInPath(
                            enemy, enemy.Position, context.MoveToPosition.Value, BattlePathType.Default);
                        // The enemy must reach the destination in fewer steps than the ranged
                        // ally, so the destination lies ahead of it.
                        if (!notBlockedPath2.GetIsValid() || notBlockedPath2.Length - 1 >= dist)
                        {
                            continue;
                        }

                        if (dist >= bestDistance)
                        {
                            continue;
                        }

                        // The enemy is skipped if another non-ranged ally can already guard this
                        // ranged ally within two steps and can reach the enemy in fewer steps than
                        // the enemy needs to reach the ranged ally.
                        if (teamTroops.Any((troop1) =>
                            {
                                if (input.BattleFacade.Level.Distance(troop1.Position, rangedTroop.Position) > MaxProtectionDistance)
                                {
                                    return false;
                                }
                                var protect1Path = input.BattleFacade.Level.PointsInPath(
                                    troop1, troop1.Position, rangedTroop.Position, BattlePathType.Static);
                                
                                if (!protect1Path.GetIsValid() || protect1Path.Length - 1 > MaxProtectionDistance)
                                {
                                    return false;
                                }
                                
                                var path2 = input.BattleFacade.Level.PointsInPath(
                                    troop1, troop1.Position, enemy.Position, BattlePathType.Default);

                                return path2.GetIsValid() && path2.Length - 1 < dist;

                            }))
                            continue;

                        bestCandidate = enemy;
                        bestDistance = dist;
                        bestPath = path;
                        bestRange = range;
                        bestMove = move;
                    }

                    if (bestCandidate == null)
                        continue;

                    var damageMul = 1f;
                    // The threat doubling ignores the protector multiplier: the enemy must reach
                    // within range plus a single movement and show positive minimum melee damage
                    // against the ranged ally.
                    if (bestDistance <= bestRange + bestMove)
                    {
                        var bestPrediction = input.BattleFacade.Troops.GetAttackPreview(bestCandidate, rangedTroop, DamageType.Melee, true);
                        if (bestPrediction.DamageRange.min > 0)
                        {
                            damageMul = ThreatenedMultiplier;
                        }
                    }
                    
                    var protectPoints = CalculatePointsFromPath(context.MoveToPosition.Value, neighbourPoints, bestPath);
                    protectSum += protectPoints * damageMul;
                }
                
                // No ranged ally was protected.
                if (protectSum <= 0)
                    return Fennelia.UtilityAI.UtilityCalculation.Indifferent;

                var points = Mathf.Clamp01(protectSum / MaxPoints);

                float evalScore = input.Defines.Considerations.Movement.CanProtectRangedTroopsScore;
                // Starts at 1 and loses 0.25 for an aggressor, 0.25 for any non-Protector, and
                // 0.25 more for Charger or Striker; an aggressive Striker ends at 0.25.
                var perc = 1f;
                if (targets.AggressorData != null && targets.AggressorData.IsAggressor)
                    perc -= 0.25f;
                if (targets.TroopRole != TroopRole.Protector)
                    perc -= 0.25f;
                switch (targets.TroopRole)
                {
                    case TroopRole.Charger:
                    case TroopRole.Striker:
                        perc-=0.25f;
                        break;
                }
                perc = Mathf.Clamp01(perc);
                evalScore *= perc;
                
                return Evaluate(points, aiPool, evalScore);
            });
        }

        /// <summary>
        /// Gives 2 if the path passes through the destination, plus 1 for each node adjacent to the
        /// destination. For example, a 6-node path whose nodes 1 and 2 border the destination
        /// scores 2.
        /// </summary>
        private int CalculatePointsFromPath(Vector2Int movToPosition, int2[] neighbourPoints, PathNode[] path)
        {
            // A path of one node or none scores zero.
            if (path.Length < 2)
                return 0;

            int res = 0;
            if (path.ContainsPoint(movToPosition.ToInt2()))
            {
                res = (int)ThreatenedMultiplier;
            }
            // The final two nodes of the path are never checked for adjacency.
            for (int i = 0; i < path.Length - 2; i++)
            {
                if (neighbourPoints.Contains(path[i].point))
                {
                    res++;
                }
            }

            return res;
        }
    }
}
