/*
 * Scores the Defend ability for a candidate position with one fixed consideration. A defender gets
 * the base class's AbilityAverageScore and an aggressor gets AbilityMinScore, and either value is
 * multiplied by the configured DefendScore weight.
 */
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Battle.Facade;
using Fennelia.UtilityAI;
using UnityEngine;

namespace SongsOfConquest.Common.Ai.Battle.Options
{
	public class TroopAbilityDefendOption : AbstractTroopAbilityOption
	{
		public TroopAbilityDefendOption(ICommonBattleFacade battleFacade, ICommonBattleCommandsFacade commandsFacade, ITroopAbilityUtility abilityUtility) : base(battleFacade, commandsFacade, abilityUtility)
		{
		}

		protected override TroopAbilityType Ability => TroopAbilityType.Defend;
		protected override bool UsePositionConsiderations => true;
		protected override bool UseTargetPosition => false;

		public override bool AlwaysGood => true;

		protected override void InitAbilityConsiderations()
		{
			Consider("(Defend) Use ability",
				input =>
				{
					// The aggressor flag is the only battle state read here, so enemies and the
					// candidate position do not change this score.
					var aggressionScore = input.Targets.Get(Troop).AggressorData.IsAggressor ? AbilityMinScore : AbilityAverageScore;

					var calc = TakeCalculation(40);

					calc.Score = aggressionScore * input.Defines.Considerations.Ability.DefendScore;
					return calc;
				});
		}
	}
}
