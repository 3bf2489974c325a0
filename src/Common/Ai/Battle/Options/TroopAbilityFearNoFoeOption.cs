/*
 * Scores Fear No Foe by how many allies of the troop's team are in the battle. The score reaches
 * its maximum at 11 allies for an aggressor or 9 for a defender, and is then weighted by
 * FearNoFoeScore.
 */
using System;
using System.Linq;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Battle.Facade;
using Fennelia.UtilityAI;
using UnityEngine;

namespace SongsOfConquest.Common.Ai.Battle.Options
{
	public class TroopAbilityFearNoFoeOption : AbstractTroopAbilityOption
	{
		/// <summary>
		/// Number of friendly troops in battle required for Fear no Foe score to reach maximum
		/// </summary>
		private const Single NumberOfAlliesForMaxScoreAggressor = 11f;

		/// <summary>
		/// The ally count that gives the full score when the troop's side is not the aggressor.
		/// </summary>
		private const Single NumberOfAlliesForMaxScoreDefender = 9f;

		public TroopAbilityFearNoFoeOption(ICommonBattleFacade battleFacade, ICommonBattleCommandsFacade commandsFacade, ITroopAbilityUtility abilityUtility) : base(battleFacade, commandsFacade, abilityUtility)
		{
		}

		protected override TroopAbilityType Ability => TroopAbilityType.FearNoFoe;
		protected override bool UsePositionConsiderations => true;
		protected override bool UseTargetPosition => false;

		public override bool AlwaysGood => true;

		protected override void InitAbilityConsiderations()
		{
			Consider("(Fear No Foe) Number of friends helped",
				input =>
				{
					var data = input.Targets.Get(Troop);
					var numAlliesHelped = BattleFacade.Troops.GetAllAlliesOf(Troop.TeamId).Count();
					var maxAlliesForMaxScore = data.AggressorData.IsAggressor ? NumberOfAlliesForMaxScoreAggressor : NumberOfAlliesForMaxScoreDefender;
					// Float division followed by a clamp: 6 allies on the defending side give 6 /
					// 9 ≈ 0.67, 12 allies give 1, and zero allies discard the option.
					var score = Mathf.Clamp01(numAlliesHelped / maxAlliesForMaxScore);
					if (score == 0) return UtilityCalculation.ThrowAway;
					var calc = TakeCalculation(40);
					calc.Score = score * input.Defines.Considerations.Ability.FearNoFoeScore;
					return calc;
				});
		}
	}
}
