/*
 * Scores Bull Rush, a charge in a straight horizontal line from the option's position. Attackers
 * charge toward increasing x and defenders toward decreasing x. The option is discarded for
 * non-aggressor teams, and for positions behind the troop. It is also discarded when the charge
 * path is no longer than the troop's movement, when the charge does not end against an enemy, or
 * when projected damage on the path is too high. Otherwise the score tier grows with path length
 * in multiples of movement.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UtilityAI = Fennelia.UtilityAI;

namespace SongsOfConquest.Common.Ai.Battle.Options
{
    using Battle = SongsOfConquest.Common.Battle;

    public class TroopAbilityBullRushOption : AbstractTroopAbilityOption
    {
        /// <summary>
        /// Projected path damage must stay below 20% of the stack's total health.
        /// </summary>
        private const float MaxDamagePercentOfHealth = 0.2f;

        public TroopAbilityBullRushOption(
            Battle.ICommonBattleFacade battleFacade,
            Battle.Facade.ICommonBattleCommandsFacade commandsFacade,
            Battle.ITroopAbilityUtility abilityUtility)
            : base(battleFacade, commandsFacade, abilityUtility)
        { }

        protected override TroopAbilityType Ability => TroopAbilityType.BullRush;
        protected override bool UsePositionConsiderations => false;
        
        protected override bool UseTargetPosition => false;
        
        public override bool AlwaysGood => false;
        
        protected override void InitAbilityConsiderations()
        {
            Consider("(Bull Rush) Use ability", input =>
            {
                var aggressorBlackboardObject =
                    Blackboard.GetObjects<IsAggressorBlackboardObject>().FirstOrDefault(o =>
                        o.TeamId == Troop.TeamId);

                // Only an aggressor team considers Bull Rush.
                if (!aggressorBlackboardObject.IsAggressor)
                {
                    return UtilityAI.UtilityCalculation.ThrowAway;
                }
                
                var targetPosition = Position.Value;
                var movingRight = Troop.TeamId == BattleFacade.Teams.AttackingTeam.Id;

                // Moving right, a start position with a smaller x is behind the troop. On an even
                // row, so is a start position with the same x. Moving left, the same test applies
                // to a larger x, and to the same x on an odd row.
                if (targetPosition != Troop.Position)
                {
                    if (movingRight)
                    {
                        if (targetPosition.x < Troop.Position.x
                            || (targetPosition.y % 2 == 0 && targetPosition.x == Troop.Position.x))
                        {
                            return UtilityAI.UtilityCalculation.ThrowAway;
                        }
                    }
                    else
                    {
                        if (targetPosition.x > Troop.Position.x
                            || (targetPosition.y % 2 == 1 && targetPosition.x == Troop.Position.x))
                        {
                            return UtilityAI.UtilityCalculation.ThrowAway;
                        }   
                    }  
                }

                var movement = Troop.Stats.Movement.GetValue();

                // Only enemies on the start row or the rows directly above and below count. Those
                // rows are clamped to the default map height.
                var minY = Math.Clamp(Position.Value.y - 1, 0, Constants.Battle.DEFAULT_MAP_SIZE.y - 1);
                var maxY = Math.Clamp(Position.Value.y + 1, 0, Constants.Battle.DEFAULT_MAP_SIZE.y - 1);

                var enemies = new List<Battle.IBattleTroopState>();

                foreach (var enemy in BattleFacade.Troops.GetAllEnemiesOf(Troop.TeamId))
                {
                    if(enemy.Position.y < minY) continue;
                    if(enemy.Position.y > maxY) continue;
                    
                    enemies.Add(enemy);
                }
                
                if (!enemies.Any())
                {
                    return UtilityAI.UtilityCalculation.ThrowAway;
                }

                var position = targetPosition;
                
                var horizontalJump = new Vector2Int(movingRight ? 1 : -1, 0);
                var path = new List<Vector2Int>();

                var hitSomethingInPath = false;
                
                // Steps one hex at a time until elevation blocks the move or a hex is not
                // walkable. Only walkable hexes go into the path. The blocking hex counts as a hit
                // only when a counted enemy stands on it.
                while (true)
                {
                    var nextPosition = position + horizontalJump;

                    if (!BattleFacade.Level.IsTraversableElevation(position, nextPosition))
                    {
                        break;
                    }
                    
                    if (!BattleFacade.Level.IsWalkable(Troop.TeamId, nextPosition))
                    {
                        if(!enemies.Any(t => t.Position == nextPosition)) break;

                        hitSomethingInPath = true;
                        break;
                    }
                    
                    path.Add(nextPosition);

                    position = nextPosition;
                }

                var distance = path.Count;
                
                // A path no longer than movement, including an empty one, is discarded.
                if(distance <= movement) return UtilityAI.UtilityCalculation.ThrowAway;

                // If the walk stopped without a hit, an enemy adjacent to the final hex still
                // counts. This applies only when at least one step was taken.
                if (!hitSomethingInPath && position != targetPosition)
                {
                    var neighbours = position.GetNeighbourHexes();
                    foreach (var neighbourPosition in neighbours)
                    {
                        if (enemies.Any(t => t.Position == neighbourPosition))
                        {
                            hitSomethingInPath = true;
                            break;
                        }
                    }
                }
                
                if(!hitSomethingInPath) return UtilityAI.UtilityCalculation.ThrowAway;

                var damageFromEnemies = input.CalcDamageFromEnemiesOnPath(Troop, path);
                var damageFromMapEntities = input.CalcDamageFromMapEntitiesOnPath(Troop, path);

                var totalDamage = damageFromEnemies + damageFromMapEntities;
                var maxTargetHealth = Troop.CurrentHealth;

                // Total health is the front troop's current health plus full health for the rest
                // of the stack. Example: 8 current, 10 maximum and size 3 give 28, so damage of 6
                // (about 21%) discards the option.
                if (Troop.Stats.Size > 1)
                {
                    maxTargetHealth += Troop.Stats.MaxHealth.GetValue() * (Troop.Stats.Size - 1);
                }

                if (totalDamage / (float)maxTargetHealth  >= MaxDamagePercentOfHealth)
                {
                    return UtilityAI.UtilityCalculation.ThrowAway;                 
                }
                
                // Example with movement 3: a path of 15 or more gives the maximum tier, 12 gives
                // high, 9 gives average, and 6 gives low. A path of 4 or 5 keeps the minimum tier.
                var score = AbilityMinScore;
                if (distance >= movement * 5)
                {
                    score = AbilityMaxScore;
                } 
                else if (distance >= movement * 4)
                {
                    score = AbilityHighScore;
                } 
                else if (distance >= movement * 3)
                {
                    score = AbilityAverageScore;
                }
                else if (distance >= movement * 2)
                {
                    score = AbilityLowScore;
                }

                var calc = TakeCalculation(40);
                calc.Score = score * input.Defines.Considerations.Ability.BullRushScore;

                return calc;
            });
        }
    }
}
