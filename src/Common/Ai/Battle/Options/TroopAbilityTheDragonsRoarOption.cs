/*
 * Scores the AI option of using The Dragons Roar by how many enemies the troop's team faces. Seven
 * or more enemies earn the full configured score, and no enemies discard the option.
 */
using System.Linq;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Battle.Facade;
using Fennelia.UtilityAI;
using UnityEngine;

namespace SongsOfConquest.Common.Ai.Battle.Options
{
    public class TroopAbilityTheDragonsRoarOption : AbstractTroopAbilityOption
    {
        private const float NumberOfEnemiesForMaxScore = 7f;

        public TroopAbilityTheDragonsRoarOption(ICommonBattleFacade battleFacade,
            ICommonBattleCommandsFacade commandsFacade,
            ITroopAbilityUtility abilityUtility) : base(battleFacade, commandsFacade, abilityUtility)
        {
        }

        protected override TroopAbilityType Ability => TroopAbilityType.TheDragonsRoar;
        protected override bool UsePositionConsiderations => true;
        protected override bool UseTargetPosition => false;

        public override bool AlwaysGood => true;

        protected override void InitAbilityConsiderations()
        {
            Consider("(The Dragons Roar) Number of enemies debuffed", input =>
            {
                // The enemy count is divided by 7 and clamped, so 3 enemies give about 0.43 and 10
                // enemies give 1.
                var result = Mathf.Clamp01(BattleFacade.Troops.GetAllEnemiesOf(Troop.TeamId).Count() / NumberOfEnemiesForMaxScore);
                if (result == 0) return UtilityCalculation.ThrowAway;

                var calc = TakeCalculation();
                calc.Score = result * input.Defines.Considerations.Ability.TheDragonsRoarScore;
                return calc;
            });
        }
    }
}
