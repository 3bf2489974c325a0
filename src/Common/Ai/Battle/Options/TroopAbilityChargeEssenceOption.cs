/*
 * Scores Charge Essence, skipping it when the commander's essence wallet is always empty or the
 * team is very highly aggressive. For stacks whose average damage times size reaches 40, it also
 * skips when attacking now looks better. A multi-attack troop skips when two enemies are reachable
 * together. A single-attack troop skips when an enemy is attackable from where it stands and its
 * role is one of the listed attacking roles. The remaining cases get a tier from aggression via
 * CalcModifier.
 */
using System.Linq;
using UtilityAI = Fennelia.UtilityAI;

namespace SongsOfConquest.Common.Ai.Battle.Options
{
    using Battle = SongsOfConquest.Common.Battle;

    public class TroopAbilityChargeEssenceOption : AbstractTroopAbilityOption
    {
        /// <summary>
        /// Threshold for total stack damage. It is also passed to TakeCalculation, the same 40 the
        /// other ability options use.
        /// </summary>
        private const int DamageThreshold = 40;
        public TroopAbilityChargeEssenceOption(
            Battle.ICommonBattleFacade battleFacade,
            Battle.Facade.ICommonBattleCommandsFacade commandsFacade,
            Battle.ITroopAbilityUtility abilityUtility)
            : base(battleFacade, commandsFacade, abilityUtility)
        { }

        protected override TroopAbilityType Ability => TroopAbilityType.ChargeEssence;
        protected override bool UsePositionConsiderations => true;

        protected override bool UseTargetPosition => false;
        
        public override bool AlwaysGood => false;
        
        protected override void InitAbilityConsiderations()
        {
            Consider("(Charge Essence) Use ability", input =>
            {
                var targetData = input.Targets.Get(Troop);
                
                if (input.BattleFacade.Commanders.GetForTeam(Troop.TeamId).EssenceWallet.AlwaysEmpty)
                {
                    return UtilityAI.UtilityCalculation.ThrowAway;
                }
                
                if (targetData.AggressorData.VeryHighAggression)
                {
                    return UtilityAI.UtilityCalculation.ThrowAway;
                }
                
                // Example: an average damage of 5 with size 8 gives 40, which meets the threshold,
                // so the attack checks apply.
                if (Troop.Stats.Damage.GetValue().average * Troop.Stats.Size >= DamageThreshold)
                {
                    // For multiple attacks, two or more enemies attackable from the current
                    // position count. So do any two attackable enemies that stand next to each
                    // other. Either case discards the option.
                    if (Troop.Stats.Attacks.GetValue() > 1)
                    {
                        bool isAttackablePositionMet = false;

                        if (BattleFacade.Level.AllAttackableEnemiesFromCurrentPosition(Troop).Count() >= 2)
                        {
                            isAttackablePositionMet = true;
                        }
                        else
                        {
                            var allAttackableEnemies = BattleFacade.Level.AllAttackableEnemies(Troop);

                            foreach (var enemy in allAttackableEnemies)
                            {
                                if (allAttackableEnemies.Exists(t =>
                                        t != enemy && BattleFacade.Level.AreNeighbors(t.Position.ToInt2(), enemy.Position.ToInt2())))
                                {
                                    isAttackablePositionMet = true;
                                }
                            }
                        }
                        
                        if(isAttackablePositionMet) return UtilityAI.UtilityCalculation.ThrowAway;
                    }
                    else if (BattleFacade.Level.AllAttackableEnemiesFromCurrentPosition(Troop).Any())
                    {
                        switch (targetData.TroopRole)
                        {
                            case TroopRole.Default:
                            case TroopRole.StaticShooter:
                            case TroopRole.MobileShooter:
                            case TroopRole.Striker:
                            case TroopRole.Charger:
                            {
                                return UtilityAI.UtilityCalculation.ThrowAway;
                            }
                        }
                    }
                }
                
                var score = CalcModifier(targetData);

                var calc = TakeCalculation(DamageThreshold);
                calc.Score = input.Defines.Considerations.Ability.ChargeEssenceScore * score;

                return calc;
            });
        }

        /// <summary>
        /// An aggressor gets the low tier, or the minimum under high aggression. A non-aggressor
        /// gets the average tier, raised to high under low aggression and to maximum under very low
        /// aggression, which is checked last.
        /// </summary>
        private float CalcModifier(BattleTargetDecisionInput.Data targetData)
        {
            var score = AbilityAverageScore;
            if (targetData.AggressorData.IsAggressor)
            {
                score = AbilityLowScore;
                if (targetData.AggressorData.HighAggression)
                {
                    score = AbilityMinScore;
                }
            }
            else
            {
                if (targetData.AggressorData.LowAggression)
                {
                    score = AbilityHighScore;
                }
                
                if (targetData.AggressorData.VeryLowAggression)
                {
                    score = AbilityMaxScore;
                }
            }

            return score;
        }
    }
}
