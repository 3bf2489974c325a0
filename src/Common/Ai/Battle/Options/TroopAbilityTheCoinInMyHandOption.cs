/*
 * Scores the AI option of using The Coin in my Hand by how many allies the troop has, scaled
 * against the configured ability score. The computation matches the Stoutheart Shall Stand option
 * except for the configured score it multiplies.
 */
using System.Linq;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Battle.Facade;
using Fennelia.UtilityAI;
using UnityEngine;

namespace SongsOfConquest.Common.Ai.Battle.Options
{
    public class TroopAbilityTheCoinInMyHandOption : AbstractTroopAbilityOption
    {
        public TroopAbilityTheCoinInMyHandOption(ICommonBattleFacade battleFacade,
            ICommonBattleCommandsFacade commandsFacade,
            ITroopAbilityUtility abilityUtility) : base(battleFacade, commandsFacade, abilityUtility)
        {
        }

        protected override TroopAbilityType Ability => TroopAbilityType.TheCoinInMyHand;
        protected override bool UsePositionConsiderations => true;
        protected override bool UseTargetPosition => false;

        public override bool AlwaysGood => true;

        protected override void InitAbilityConsiderations()
        {
            Consider("(The Coin in my hand) Number of friends helped", input =>
            {
                var aggressorStatus = input.Targets.Get(Troop).AggressorData;
                var friendsNumber = BattleFacade.Troops.GetAllAlliesOf(Troop)
                                                .Count();


                // The full score needs 7 allies for an aggressor and 5 otherwise. For example, 3
                // allies give 3/7 ≈ 0.43 or 0.6, and extra allies past the target are clamped
                // away.
                var amount = aggressorStatus.IsAggressor ? 7 : 5;

                var result = Mathf.Clamp01(friendsNumber / (float)amount);
                // Zero allies discards the option.
                if (result == 0) return UtilityCalculation.ThrowAway;

                var calc = TakeCalculation();
                calc.Score = result * input.Defines.Considerations.Ability.TheCoinInMyHandScore;
                return calc;
            });
        }
    }
}
