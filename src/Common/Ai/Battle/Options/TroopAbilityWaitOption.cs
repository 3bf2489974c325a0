/*
 * Scores the AI option of using the Wait ability through three considerations. Waiting is
 * discarded if an enemy still to act this round already has this troop in melee reach, or if the
 * troop cannot attack at all. It is also discarded if its team is marked high aggression, or under
 * a splash check for troops carrying SD. Otherwise the score grows with enemies still to act this
 * round that are out of reach now but could come within reach. A bonus applies when nothing is
 * attackable now.
 */
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Battle.Facade;
using Fennelia.UtilityAI;
using UnityEngine;

namespace SongsOfConquest.Common.Ai.Battle.Options
{
    public class TroopAbilityWaitOption : AbstractTroopAbilityOption
    {
        /// <summary>
        /// Four extra reachable enemies give the full score.
        /// </summary>
        private const int NumberOfExtraTargetsGainedByWaitingForMaxScore = 4;

        public TroopAbilityWaitOption(ICommonBattleFacade battleFacade,
            ICommonBattleCommandsFacade commandsFacade,
            ITroopAbilityUtility abilityUtility) : base(battleFacade, commandsFacade, abilityUtility)
        {
        }

        protected override TroopAbilityType Ability => TroopAbilityType.Wait;
        protected override bool UsePositionConsiderations => true;
        protected override bool UseTargetPosition => false;

        public override bool AlwaysGood => false;

        protected override void InitAbilityConsiderations()
        {
            Consider("(Wait) Risks being attacked", _ =>
            {
                // Any enemy still to act this round whose melee reach already includes this troop
                // discards waiting.
                bool hasEnemyWithMeleeRangeOnHim = BattleFacade
                                                   .Queue.GetTroopsRemainingInRound()
                                                   .Where(troop => troop.TeamId != Troop.TeamId)
                                                   .Any(enemy => BattleFacade.Level.AllEnemiesWithinMeleeReach(enemy).Contains(Troop));

                return hasEnemyWithMeleeRangeOnHim ? UtilityCalculation.ThrowAway : UtilityCalculation.Indifferent;
            });

            Consider("(Wait) Can attack", _ => Troop.GetCanAttackAtAll() ? UtilityCalculation.Indifferent : UtilityCalculation.ThrowAway);

            Consider("(Wait) Additional targets gained by waiting", input =>
            {
                // Reads the team's aggression flag from the blackboard; high aggression discards
                // waiting.
                bool highAggression = Blackboard.GetObjects<IsAggressorBlackboardObject>().FirstOrDefault(o => o.TeamId == Troop.TeamId)!.HighAggression;
                if (highAggression) return UtilityCalculation.ThrowAway;

                List<IBattleTroopState> currentlyAttackableEnemies = BattleFacade.Level.AllAttackableEnemies(Troop).ToList();

                if (currentlyAttackableEnemies.Count > 0)
                {
                    // When the troop carries SD and has enemies attackable now, this check runs on
                    // each of them. Waiting is discarded as soon as one such enemy's barrage
                    // splash positions hold no attackable troop of this team.
                    if (Troop.Bacterias.Any(x => x.BacteriaType == BacteriaTypes.SD))
                    {
                        foreach (var attackableEnemy in currentlyAttackableEnemies)
                        {
                            if (BattleAttackUtilities.GetBarrageSplashPositions(attackableEnemy.Position).Select(position => BattleFacade.Troops.GetAtPoint(Troop.TeamId, position))
                                               .Where(troop => troop != null && troop.TeamId == Troop.TeamId)
                                               .Count(troop => troop.GetCanBeAttacked()) == 0)
                            {
                                return UtilityCalculation.ThrowAway;
                            }
                        }
                    }
                }

                // This is the longer of the troop's melee and ranged maximum ranges, counting 0
                // for an attack kind it lacks.
                int maxAttackRange = Mathf.Max(Troop.GetIsMelee() ? Troop.Stats.MeleeAttack.Range.GetValue().max : 0,
                                               Troop.GetIsRanged() ? Troop.Stats.RangedAttack.Range.GetValue().max : 0);

                // Counts enemies still to act this round that are not attackable now but lie
                // within a reach limit. That limit is both troops' remaining moves plus that range
                // plus 1. The count is divided by 4, so 2 such enemies give 0.5.
                var additionalTargetsCanBeAttacked = BattleFacade.Queue.GetTroopsRemainingInRound()
                                                                 .Where(t => t.TeamId != Troop.TeamId && !currentlyAttackableEnemies.Contains(t))
                                                                 .Count(notCurrentlyAttackableEnemy => BattleFacade.Level.Distance(Troop.Position, notCurrentlyAttackableEnemy.Position) <=
                                                                                                       Troop.MovesLeft + notCurrentlyAttackableEnemy.MovesLeft + maxAttackRange + 1) /
                                                     (float)NumberOfExtraTargetsGainedByWaitingForMaxScore;

                // With no enemy attackable now, the low ability score is added, so waiting can
                // still score with zero new targets.
                additionalTargetsCanBeAttacked += currentlyAttackableEnemies.Count == 0 ? AbilityLowScore : 0;
                // Zero here means no new targets and at least one current target, so waiting gains
                // nothing.
                if (additionalTargetsCanBeAttacked == 0) return UtilityCalculation.ThrowAway;

                var calc = TakeCalculation();
                // The value is clamped to 1 before scaling the configured Wait score, so more than
                // 4 new targets earn no more.
                calc.Score = Mathf.Clamp01(additionalTargetsCanBeAttacked) * input.Defines.Considerations.Ability.WaitScore;
                return calc;
            });
        }
    }
}
