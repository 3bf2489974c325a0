/*
 * Scores the Bombard ability and picks the enemy whose position becomes the ability's target
 * position. For every attackable enemy, it sums the blast damage that a ranged hit centred on that
 * enemy would deal to all attackable troops within radius 2. Damage to the troop's own team is
 * subtracted, and killed stacks carry a fixed bonus or penalty. The enemy with the best net result
 * wins if that result beats every direct ranged preview seen so far. The winner's net damage is
 * then normalised against a heuristic maximum.
 */
using System;
using System.Linq;
using UnityEngine;
using SongsOfConquest.Common.Battle;
using UtilityAI = Fennelia.UtilityAI;

namespace SongsOfConquest.Common.Ai.Battle.Options
{
    using Battle = SongsOfConquest.Common.Battle;

    public class TroopAbilityBombardOption : AbstractTroopAbilityOption
    {
        /// <summary>
        /// Number of blast hits assumed when building the maximum damage used to normalise the
        /// score.
        /// </summary>
        private const int MaxNumberOfHits = 7;
        private const int ExtraPenaltyPerKilledFriendlyStack = 50;
        private const int ExtraScorePerKilledEnemyStack = 25;
        public TroopAbilityBombardOption(
            Battle.ICommonBattleFacade battleFacade,
            Battle.Facade.ICommonBattleCommandsFacade commandsFacade,
            Battle.ITroopAbilityUtility abilityUtility)
            : base(battleFacade, commandsFacade, abilityUtility)
        { }

        protected override TroopAbilityType Ability => TroopAbilityType.Bombard;
        protected override bool UsePositionConsiderations => true;
        
        protected override bool UseTargetPosition => true;
        
        public override bool AlwaysGood => false;
        
        protected override void InitAbilityConsiderations()
        {
            Consider("(Bombard) Use ability", input =>
            {
                if (!Troop.CouldPerformRangedAttackIfAtPosition(input.Converter, input.BattleFacade,
                        MoveAction.TargetPosition))
                {
                    return UtilityAI.UtilityCalculation.ThrowAway;
                }
                
                var targets = input.BattleFacade.Troops.GetAllEnemiesOf(Troop.TeamId)
                    .Where(t => Troop.GetCanAttackOtherTroopAtAll(t)).ToList();

                if (!targets.Any())
                {
                    return UtilityAI.UtilityCalculation.ThrowAway;
                }

                var targetPositionIsDifferentFromCurrentPosition = MoveAction.TargetPosition != Troop.Position;
                
                Battle.IBattleTroopState target = null;
                var highestDamage = 0;

                // Tracks the highest average ranged damage among enemies actually in range,
                // updated before each enemy's blast is judged. A blast target must match or beat
                // this value, so the comparison depends on enemy order.
                var maxPerceivedDamage = 0;

                foreach (var enemy in targets)
                {
                    var isWithinRange = BattleFacade.Troops.GetIsWithinAttackRange(
                        Troop,
                        MoveAction.TargetPosition,
                        enemy.Position,
                        Battle.DamageType.Ranged);

                    if (isWithinRange)
                    {
                        var isWithinDeadlyRange =
                            BattleFacade.Troops.GetIsWithinDeadlyRange(
                                Troop,
                                MoveAction.TargetPosition,
                                enemy.Position,
                                Battle.DamageType.Ranged);

                        var preview = BattleFacade.Troops.GetAttackPreview(
                            Troop,
                            enemy,
                            Battle.DamageType.Ranged,
                            forceIsWithinRange: isWithinRange,
                            forceIsWithinDeadlyRange: isWithinDeadlyRange);

                        if (preview.DamageRange.average > maxPerceivedDamage)
                        {
                            maxPerceivedDamage = preview.DamageRange.average;
                        }
                    }
                    
                    var damageToFriendlies = 0;
                    var damageToEnemies = 0;
                    
                    // Every attackable troop within radius 2 of the enemy counts, whichever team
                    // it belongs to. This includes the enemy at the centre.
                    foreach (var point in BattleFacade.Level.PointsInCircle(enemy.Position, 2f))
                    {
                        var blastVictim = BattleFacade.Troops.GetAtPoint(Troop.TeamId, point.ToVector2Int());
                        
                        if (blastVictim != null && blastVictim.GetCanBeAttacked())
                        {
                            var preview = BattleFacade.Troops.CalculateDamage(Troop, blastVictim,
                                Battle.DamageType.Ranged,
                                true,
                                false,
                                false,
                                false,
                                0.5f);
                            
                            // Friendly damage is summed as a penalty, and an enemy's damage is
                            // summed as gain. A stack reduced to size 0 adds 50 on the friendly
                            // side or 25 on the enemy side.
                            if (blastVictim.TeamId == Troop.TeamId)
                            {
                                var colleteralDamage = preview.Damage;
                                if (preview.SizeAfter == 0)
                                {
                                    // Adding the penalty to the damage makes a killed friendly
                                    // stack cost more than the damage alone. Example: 30 damage
                                    // plus 50 gives 80.
                                    colleteralDamage += ExtraPenaltyPerKilledFriendlyStack;
                                }

                                damageToFriendlies += Math.Max(0, colleteralDamage);
                            }
                            else
                            {
                                var enemyDamageScore = preview.Damage;
                                if (preview.SizeAfter == 0)
                                {
                                    enemyDamageScore += ExtraScorePerKilledEnemyStack;
                                }

                                damageToEnemies += enemyDamageScore;
                            }
                        }
                    }
                    
                    // Net value of bombarding this enemy. Example: 60 to enemies plus a 25 kill
                    // bonus, minus 30 to a friendly, gives 55.
                    var perceivedDamage = damageToEnemies - damageToFriendlies;

                    // The result must be positive, at least the best direct ranged average so far,
                    // and strictly above the current best blast. A tie keeps the earlier enemy.
                    if (perceivedDamage > 0 && perceivedDamage >= maxPerceivedDamage)
                    {
                        if (perceivedDamage > highestDamage)
                        {
                            target = enemy;
                            highestDamage = perceivedDamage;
                        }
                    }
                }

                if (target == null)
                {
                    return UtilityAI.UtilityCalculation.ThrowAway;
                }

                // The chosen enemy's position becomes the ability's target position.
                TargetPosition = target.Position;

                // Example: size 10 and a maximum damage of 4 give 10 × 4 × 0.5 × 7 = 140. A
                // highest damage of 70 then scores 0.5, and anything above 140 clamps to 1.
                var maximumHeuristicDamage = Troop.Stats.Size * Troop.Stats.Damage.GetValue().max * 0.5f * MaxNumberOfHits;
                var score = Mathf.Clamp01(highestDamage / maximumHeuristicDamage);

                var calc = TakeCalculation(40);
                calc.Score = score * input.Defines.Considerations.Ability.BombardScore;

                return calc;
            });
        }
    }
}
