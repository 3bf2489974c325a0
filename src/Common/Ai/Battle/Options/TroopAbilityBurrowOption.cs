/*
 * Scores Burrow and picks a burrow destination next to a distant enemy. Adjacent enemies are
 * checked first. If some are adjacent but none out-damages the troop by more than half, the option
 * is discarded. Enemies beyond reach, or in another room, supply walkable neighbour hexes that no
 * burrowing ally already targets. Each hex the ability accepts is scored by its adjacent enemies,
 * the damage exchange, the distance covered and room separation. The best positive score becomes
 * the target position, normalised to 120 and weighted by the team's aggression level.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using SongsOfConquest.Common.Battle;
using UtilityAI = Fennelia.UtilityAI;

namespace SongsOfConquest.Common.Ai.Battle.Options
{
    using Battle = SongsOfConquest.Common.Battle;

    public class TroopAbilityBurrowOption : AbstractTroopAbilityOption
    {
        /// <summary>
        /// Normalising cap for a candidate's raw score; higher totals clamp to 1.
        /// </summary>
        private const int MaxScore = 120;

        public TroopAbilityBurrowOption(
            Battle.ICommonBattleFacade battleFacade,
            Battle.Facade.ICommonBattleCommandsFacade commandsFacade,
            Battle.ITroopAbilityUtility abilityUtility)
            : base(battleFacade, commandsFacade, abilityUtility)
        { }

        protected override TroopAbilityType Ability => TroopAbilityType.Burrow;
        protected override bool UsePositionConsiderations => false;
        
        protected override bool UseTargetPosition => true;
        
        public override bool AlwaysGood => false;
        
        protected override void InitAbilityConsiderations()
        {
            Consider("(Burrow) Use ability", input =>
            {
                var movingRight = BattleFacade.Teams.AttackingTeam.Id == Troop.TeamId ? 1 : -1;
                var movement = Troop.Stats.Movement.GetValue();
                // Burrowing allies' destinations are excluded below, so two troops do not pick the
                // same hex.
                var burrowingTroopPositions = BattleFacade.Troops.GetAllAlliesOf(Troop).Where(
                    t => t.IsBurrowing).ToList();
                
                Vector2Int? bestTarget = null;
                var highestScore = 0;
                var potentialTargetPositions = new List<Vector2Int>();

                var potentiallyNeedsToBurrow = false;
                var goingToRunAtMeLater = false;
                
                foreach (var enemy in BattleFacade.Troops.GetAllEnemiesOf(Troop.TeamId))
                {
                    var distance = BattleFacade.Level.Distance(Troop.Position, enemy.Position);

                    // An adjacent enemy marks the troop as possibly needing to leave. That enemy
                    // counts as a threat when its average melee damage on the troop exceeds 1.5
                    // times the troop's own. Example: the troop deals 10, so a threat deals more
                    // than 15.
                    if (distance == 1)
                    {
                        potentiallyNeedsToBurrow = true;
                        
                        var preview = BattleFacade.Troops.GetAttackPreview(Troop, enemy, Battle.DamageType.Melee);

                        var damageThreshold = preview.DamageRange.average * 1.5f;

                        var previewNext = BattleFacade.Troops.GetAttackPreview(enemy, Troop, Battle.DamageType.Melee);

                        if (previewNext.DamageRange.average > damageThreshold)
                        {
                            goingToRunAtMeLater = true;
                        }
                    }
                    else
                    {
                        // Candidate hexes come only from enemies farther than movement + 1 or in
                        // another room, which a normal move is not expected to reach.
                        if(distance > movement + 1 || !input.IsInSameRoom(Troop, enemy))
                        {
                            var neighbours = enemy.Position.GetNeighbourHexes();
                        
                            foreach (var neighbourPosition in neighbours)
                            {
                                if (BattleFacade.Level.IsWalkable(Troop.TeamId, neighbourPosition)
                                    && !potentialTargetPositions.Contains(neighbourPosition)
                                    && !burrowingTroopPositions.Any(t => t.BurrowTarget == neighbourPosition))
                                {
                                    potentialTargetPositions.Add(neighbourPosition);
                                }
                            }   
                        }
                    }
                }

                // Adjacent enemies that are not threats make burrowing pointless here. With no
                // adjacent enemies, or with at least one threat, scoring continues.
                if (potentiallyNeedsToBurrow && !goingToRunAtMeLater)
                {
                    return UtilityAI.UtilityCalculation.ThrowAway;
                }

                var burrowAbility = AbilityUtility.GetAbilityDefinition(Ability);

                foreach (var possibleTarget in potentialTargetPositions)
                {
                    var isValidTargetForAbility = AbilityUtility.IsValidTargetForAbility(
                        Troop,
                        Troop.Position,
                        burrowAbility,
                        possibleTarget);

                    if (isValidTargetForAbility)
                    {
                        var score = 0;

                        var insideOfRoom = true;
                        
                        var neighbours = possibleTarget.GetNeighbourHexes();
                        
                        foreach (var neighbourPosition in neighbours)
                        {
                            var enemy = BattleFacade.Troops.GetAtPoint(Troop.TeamId, neighbourPosition);
                            
                            if (enemy != null && enemy.TeamId != Troop.TeamId)
                            {
                                // Each adjacent enemy adds 20 if ranged. It adds 10 more if it
                                // shares the row and the hex lies one step past it in the troop's
                                // travel direction.
                                score += enemy.GetIsRanged() ? 20 : 0;

                                if (possibleTarget.y == enemy.Position.y)
                                {
                                    if (possibleTarget.x == enemy.Position.x + movingRight)
                                    {
                                        score += 10;
                                    }
                                }
                                
                                // Any adjacent enemy that shares a room with the troop clears the
                                // flag, so the room bonus below is lost.
                                if(insideOfRoom && input.IsInSameRoom(Troop, enemy))
                                {
                                    insideOfRoom = false;
                                }
                                        
                                var preview = BattleFacade.Troops.GetAttackPreview(Troop, enemy, possibleTarget);
                                    
                                var previewNext = BattleFacade.Troops.GetAttackPreview(enemy, Troop, Battle.DamageType.Melee);
                                    
                                // The damage exchange adds 10, or 20 when the troop deals more
                                // than double. It subtracts 10, or 20 when the enemy deals more
                                // than double.
                                if (preview.DamageRange.average > previewNext.DamageRange.average)
                                {
                                    score += 10;

                                    if (preview.DamageRange.average
                                        > previewNext.DamageRange.average * 2)
                                    {
                                        score += 10;
                                    }
                                }
                                else
                                {
                                    score -= 10;

                                    if (previewNext.DamageRange.average
                                        > preview.DamageRange.average * 2)
                                    {
                                        score -= 10;
                                    }
                                }     
                            }
                        }

                        // Candidates with no positive score are dropped. With no adjacent enemy, a
                        // candidate scores 0 here and never earns the later bonuses.
                        if (score > 0)
                        {
                            var newDistance = BattleFacade.Level.Distance(Troop.Position, possibleTarget);
                            if (newDistance > movement)
                            {
                                score += 10;

                                if (newDistance > movement * 2)
                                {
                                    score += 10;
                                }
                            }

                            // Adds 20 when no adjacent enemy shares the troop's room.
                            if (insideOfRoom)
                            {
                                score += 20;
                            }
                        
                            if (score > highestScore)
                            {
                                bestTarget = possibleTarget;
                                highestScore = score;
                            }                            
                        }
                    }
                }

                if (!bestTarget.HasValue)
                {
                    return UtilityAI.UtilityCalculation.ThrowAway;
                }

                TargetPosition = bestTarget;
                // Example: a ranged enemy ahead on the same row gives 30, and the troop dealing
                // over double adds 20. A distance beyond twice movement adds 20 and the room bonus
                // adds 20. The total is 90, which becomes 0.75.
                var scoreToUse = Mathf.Clamp01(highestScore / (float)MaxScore);

                var aggressorBlackboardObject =
                    Blackboard.GetObjects<IsAggressorBlackboardObject>().FirstOrDefault(o =>
                        o.TeamId == Troop.TeamId);

                // The first matching aggression flag multiplies the score by a tier. With no flag
                // set, the normalised score is used as it stands.
                if (aggressorBlackboardObject.VeryHighAggression)
                {
                    scoreToUse *= AbilityMaxScore;
                }
                else if (aggressorBlackboardObject.HighAggression)
                {
                    scoreToUse *= AbilityHighScore;
                }
                else if (aggressorBlackboardObject.VeryLowAggression)
                {
                    scoreToUse *= AbilityMinScore;
                }
                else if (aggressorBlackboardObject.LowAggression)
                {
                    scoreToUse *= AbilityLowScore;
                }
                
                var calc = TakeCalculation(40);
                calc.Score = scoreToUse * input.Defines.Considerations.Ability.BurrowScore;

                return calc;
            });
        }
    }
}
