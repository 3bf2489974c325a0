/*
 * Scores the AI option of using the Smoke Bomb troop ability, with position considerations on and
 * no target position. Its single consideration scales the configured Smoke Bomb score by 0.4 when
 * the troop's aggressor data marks it as aggressor, and by 0.5 otherwise.
 */
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Battle.Facade;
using Fennelia.UtilityAI;

namespace SongsOfConquest.Common.Ai.Battle.Options
{
    public class TroopAbilitySmokeBombOption : AbstractTroopAbilityOption
    {
        public TroopAbilitySmokeBombOption(ICommonBattleFacade battleFacade,
            ICommonBattleCommandsFacade commandsFacade,
            ITroopAbilityUtility abilityUtility) : base(battleFacade, commandsFacade, abilityUtility)
        {
        }

        protected override TroopAbilityType Ability => TroopAbilityType.SmokeBomb;
        protected override bool UsePositionConsiderations => true;
        protected override bool UseTargetPosition => false;

        public override bool AlwaysGood => true;

        protected override void InitAbilityConsiderations()
        {
            Consider("(Smoke Bomb) Use ability", input =>
            {
                var aggressorStatus = input.Targets.Get(Troop).AggressorData.IsAggressor;
                // Example: with a configured score of 10, an aggressor scores 4 and any other
                // troop scores 5.
                var aggressorScore = aggressorStatus ? 0.4f : 0.5f;

                if (aggressorScore == 0) return UtilityCalculation.ThrowAway;

                var calc = TakeCalculation();
                calc.Score = aggressorScore * input.Defines.Considerations.Ability.SmokeBombScore;
                return calc;
            });
        }
    }
}
