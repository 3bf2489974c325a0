/*
 * Scores the AureliaEternal ability by how many allies the troop has. It discards the option when
 * the troop has none, and otherwise scales a configured score by that count.
 */
using System.Linq;
using UnityEngine;
using UtilityAI = Fennelia.UtilityAI;

namespace SongsOfConquest.Common.Ai.Battle.Options
{
    using Battle = SongsOfConquest.Common.Battle;

    public class TroopAbilityAureliaEternalOption : AbstractTroopAbilityOption
    {
        public TroopAbilityAureliaEternalOption(
            Battle.ICommonBattleFacade battleFacade,
            Battle.Facade.ICommonBattleCommandsFacade commandsFacade,
            Battle.ITroopAbilityUtility abilityUtility)
            : base(battleFacade, commandsFacade, abilityUtility)
        { }

        protected override TroopAbilityType Ability => TroopAbilityType.AureliaEternal;
        protected override bool UsePositionConsiderations => true;
        
        protected override bool UseTargetPosition => false;
        
        public override bool AlwaysGood => true;
        
        protected override void InitAbilityConsiderations()
        {
            Consider("(AureliaEternal) Number of friends helped", input =>
            {
                var targetData = input.Targets.Get(Troop);

                var allAllies = BattleFacade.Troops.GetAllAlliesOf(Troop).Count();
                var alliesNeedToHelp = targetData.AggressorData.IsAggressor ? 7f : 5f;

                // Dividing the ally count by 7 for an aggressor, or by 5 otherwise, caps the score
                // at 1. Example: 3 allies as an aggressor give 3/7 ≈ 0.43, and 6 allies as a
                // non-aggressor give 1.2, clamped to 1.
                var score = Mathf.Clamp01(allAllies / alliesNeedToHelp);

                if (score == 0)
                {
                    return UtilityAI.UtilityCalculation.ThrowAway;
                }
                
                var calc = TakeCalculation(40);
                calc.Score = score * input.Defines.Considerations.Ability.AureliaEternalScore;

                return calc;
            });
        }
    }
}
