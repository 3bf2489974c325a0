/*
 * Scores how a move changes the acting troop's progress toward its long-term target enemy. If the
 * troop can damage the target from the destination, it gets full value, except that a ranged troop
 * standing closer than its elevation-adjusted range is indifferent. Otherwise it compares the
 * stored path length to the target with the path length from the destination. A shorter path is
 * rewarded, and a longer one is penalised only for highly aggressive troops, both in proportion to
 * moves left.
 */
namespace SongsOfConquest.Common.Ai.Battle.Options
{
    using Fennelia.Pathfinding;
    using SongsOfConquest.Common.Battle;
    using UnityEngine;
    using System;

    public class DistanceToTargetEnemyMovementConsideration : AbstractEditableConsideration<BattleDecisionInput>
    {
        protected override void AddConsideration(Fennelia.UtilityAI.IAiOption<BattleDecisionInput> option, IAiPool aiPool, BattleOptionContext context)
        {
            option.Consider("Distance to get long term target enemy within attack range", input =>
            {
                var targets = input.Targets.Get(context.ActingTroop);
                // Indifferent when there is no long-term target or it is dead.
                if (targets.LongTermTargetEnemy == null || !targets.LongTermTargetEnemy.Target.GetIsAlive())
                    return Fennelia.UtilityAI.UtilityCalculation.Indifferent;

                var enemy = targets.LongTermTargetEnemy.Target;

                float newEval = 0f;
                float evalScore = input.Defines.Considerations.Movement.DistanceToTargetEnemyScore;
                // Checks the damage the troop could deal to the target from the destination, not
                // from where it stands.
                var damageType = input.BattleFacade.Troops.GetDamageType(context.ActingTroop, context.MoveToPosition.Value, enemy);
                if (damageType != DamageType.NoDamage)
                {
                    newEval = 1f;

                    // The range grows by the height gained. With range 5, a climb of 1 and the
                    // target 4 tiles away, 4 < 6 gives indifferent; full value remains only at or
                    // beyond the adjusted range.
                    if (damageType == DamageType.Ranged && context.ActingTroop.GetIsRanged())
                    {
                        var curElevation = input.BattleFacade.Level.GetElevation(context.ActingTroop.Position);
                        var elevation = input.BattleFacade.Level.GetElevation(context.MoveToPosition.Value);

                        var elevationDiff = elevation - curElevation;
                        
                        var newPointDist = input.BattleFacade.Level.Distance(context.MoveToPosition.Value, targets.LongTermTargetEnemy.Target.Position);
                        var attackRange = context.ActingTroop.Stats.RangedAttack.Range.GetValue().max + elevationDiff;
                        if (newPointDist < attackRange)
                        {
                            return Fennelia.UtilityAI.UtilityCalculation.Indifferent;
                        }
                    }
                }
                else
                {
                    // Prefers NormalPath; the path ignoring attackable entities replaces it when
                    // NormalPath is invalid or the other is valid and shorter. The static path is
                    // the last resort. The chosen type is reused from the destination so both
                    // lengths are measured alike.
                    var battlePathType = BattlePathType.Default;
                    var path = targets.LongTermTargetEnemy.NormalPath;
                    if (!path.GetIsValid() || targets.LongTermTargetEnemy.IgnoringAttackableEntitiesPath.GetIsValid() && 
                        targets.LongTermTargetEnemy.IgnoringAttackableEntitiesPath.Length < path.Length)
                    {
                        path = targets.LongTermTargetEnemy.IgnoringAttackableEntitiesPath;
                        battlePathType = BattlePathType.Custom;
                    }

                    if (!path.GetIsValid())
                    {
                        path = targets.LongTermTargetEnemy.OnlyStaticPath;
                        battlePathType = BattlePathType.Static;
                    }

                    int newPathLength = -1;
                    // For a ranged troop with the target inside the elevation-adjusted range, the
                    // length becomes distance + 1, a node count comparable with path.Length.
                    if (context.ActingTroop.GetIsRanged())
                    {
                        var curElevation = input.BattleFacade.Level.GetElevation(context.ActingTroop.Position);
                        var elevation = input.BattleFacade.Level.GetElevation(context.MoveToPosition.Value);

                        var elevationDiff = elevation - curElevation;
                        
                        var newPointDist = input.BattleFacade.Level.Distance(context.MoveToPosition.Value, targets.LongTermTargetEnemy.Target.Position);
                        var attackRange = context.ActingTroop.Stats.RangedAttack.Range.GetValue().max + elevationDiff;
                        if (newPointDist > attackRange)
                        {
                            newPathLength = -1;
                        }
                        else
                        {
                            newPathLength = newPointDist + 1;
                        }
                    }
                    
                    if (newPathLength == -1)
                    {
                        // A Custom path is recomputed as Default with attackable map entities
                        // allowed; the other types use no context.
                        BattlePathfinderContext pathContext = null;

                        if (battlePathType == BattlePathType.Custom)
                        {
                            pathContext = BattlePathfinder.CreateContext(BattlePathType.Default);
                            pathContext.ForbidAttackableMapEntities = false;
                        }

                        var newPath = input.BattleFacade.Level.PointsInPath(context.ActingTroop,
                            context.MoveToPosition.Value, enemy.Position, battlePathType, pathContext);

                        if (newPath.GetIsValid())
                            newPathLength = newPath.Length;
                    }

                    // Indifferent when no path exists from the destination or the length does not
                    // change.
                    if (newPathLength == -1 || newPathLength == path.Length)
                        return Fennelia.UtilityAI.UtilityCalculation.Indifferent;

                    if (newPathLength > path.Length)
                    {
                        if (targets.AggressorData == null || !targets.AggressorData.HighAggression)
                        {
                            return Fennelia.UtilityAI.UtilityCalculation.Indifferent;
                        }

                        // The change is capped at MovesLeft. Example: MovesLeft 4 and a path 2
                        // nodes longer give 2/5 = 0.4 with the score negated.
                        newEval = (float)Math.Clamp(newPathLength - path.Length, 0, context.ActingTroop.MovesLeft) / (context.ActingTroop.MovesLeft + 1);
                        evalScore *= -1;
                    }
                    else
                    {
                        // Same scale for a gain: shortening by 6 with MovesLeft 4 is capped at 4/5
                        // = 0.8.
                        newEval = (float)Math.Clamp(path.Length - newPathLength, 0, context.ActingTroop.MovesLeft) / (context.ActingTroop.MovesLeft + 1);
                    }
                }
                
                return Evaluate(newEval, aiPool, evalScore);
            });
        }
    }
}
