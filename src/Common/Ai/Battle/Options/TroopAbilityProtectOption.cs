/*
 * Scores Protect as AbilityMinScore for an aggressor. Otherwise the score depends on how many
 * friendly neighbours can currently be attacked, reaching the maximum at four, and it is then
 * weighted by ProtectScore.
 */
using System;
using System.Linq;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Battle.Facade;
using Fennelia.UtilityAI;
using UnityEngine;

namespace SongsOfConquest.Common.Ai.Battle.Options
{
	public class TroopAbilityProtectOption : AbstractTroopAbilityOption
	{
		/// <summary>
		/// Number of friendly neighbors (that can be attacked) required for protect to reach maximum value
		/// </summary>
		private const Single FriendlyNeighboursForMaxScore = 4f;

		public TroopAbilityProtectOption(ICommonBattleFacade battleFacade, ICommonBattleCommandsFacade commandsFacade, ITroopAbilityUtility abilityUtility) : base(battleFacade, commandsFacade, abilityUtility) { }

		protected override TroopAbilityType Ability => TroopAbilityType.Protect;
		protected override bool UsePositionConsiderations => true;
		protected override bool UseTargetPosition => false;

		public override bool AlwaysGood => true;

		protected override void InitAbilityConsiderations()
		{
			Consider("Check friendly neighbours that can be attacked",
				input =>
				{
					var data = input.Targets.Get(Troop);
					var score = 0f;

					// The aggressor branch ignores neighbours entirely and uses the base class's
					// minimum ability score.
					if (data.AggressorData.IsAggressor)
					{
						score = AbilityMinScore;
					}
					else
					{
						// Only neighbours that pass GetCanBeAttacked count: 3 of them give 0.75,
						// and none gives 0, which throws the option away.
						var numFriendlyNeighbours = GetFriendlyNeighbours().Count(fn => fn.GetCanBeAttacked());
						score = Mathf.Clamp01(numFriendlyNeighbours / FriendlyNeighboursForMaxScore);
					}

					if (score == 0)
						return UtilityCalculation.ThrowAway;

					var calc = TakeCalculation(40);

					calc.Score = score * input.Defines.Considerations.Ability.ProtectScore;

					return calc;
				});
		}
	}
}
