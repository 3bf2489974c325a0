/*
 * Scores the AI option of using Stoutheart Shall Stand by how many allies the troop has. That
 * count is weighed against a target number that depends on whether the troop is the aggressor, and
 * the result scales the configured ability score.
 */
using System.Linq;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Battle.Facade;
using Fennelia.UtilityAI;
using UnityEngine;

namespace SongsOfConquest.Common.Ai.Battle.Options
{
    public class TroopAbilityStoutheartShallStandOption : AbstractTroopAbilityOption
    {
        public TroopAbilityStoutheartShallStandOption(ICommonBattleFacade battleFacade,
            ICommonBattleCommandsFacade commandsFacade,
            ITroopAbilityUtility abilityUtility) : base(battleFacade, commandsFacade, abilityUtility)
        {
        }

        protected override TroopAbilityType Ability => TroopAbilityType.StoutheartShallStand;
        protected override bool UsePositionConsiderations => true;
        protected override bool UseTargetPosition => false;

        public override bool AlwaysGood => true;

        protected override void InitAbilityConsiderations()
        {
            Consider("(Stoutheart Shall Stand) Number of friends helped", input =>
            {
                var aggressorStatus = input.Targets.Get(Troop).AggressorData;
                int friendsNumber = BattleFacade.Troops.GetAllAlliesOf(Troop)
                                                .Count();

                // An aggressor needs 7 allies for the full score and any other troop needs 5. For
                // example, 4 allies give 4/7 ≈ 0.57 as aggressor and 0.8 otherwise.
                var amount = aggressorStatus.IsAggressor ? 7 : 5;

                // Clamping caps the score at 1, so allies beyond the target number add nothing.
                var result = Mathf.Clamp01(friendsNumber / (float)amount);
                // An ally count of zero discards the option.
                if (result == 0) return UtilityCalculation.ThrowAway;

                var calc = TakeCalculation();
                calc.Score = result * input.Defines.Considerations.Ability.StoutheartShallStandScore;
                return calc;
            });
        }
    }
}
