/*
 * Scores Inspire by the number of friendly neighbours returned by the base class helper, reaching
 * the full score at four neighbours, and weights the result by InspireScore.
 */
using System;
using System.Linq;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Battle.Facade;
using Fennelia.UtilityAI;
using UnityEngine;

namespace SongsOfConquest.Common.Ai.Battle.Options
{
	public class TroopAbilityInspireOption : AbstractTroopAbilityOption
	{
		/// <summary>
		/// Number of friendly, inspired, troops in battle required for Inspire score to reach maximum
		/// </summary>
		private const Single NumberOfInspiredFriendsForMaxScore = 4f;

		public TroopAbilityInspireOption(ICommonBattleFacade battleFacade, ICommonBattleCommandsFacade commandsFacade, ITroopAbilityUtility abilityUtility) : base(battleFacade, commandsFacade, abilityUtility) { }

		protected override TroopAbilityType Ability => TroopAbilityType.Inspire;
		protected override bool UsePositionConsiderations => true;
		protected override bool UseTargetPosition => false;

		public override bool AlwaysGood => true;

		protected override void InitAbilityConsiderations()
		{
			Consider("Consider friendly neighbours",
				input =>
				{
					// Neighbours are counted without any filter, unlike Protect, which counts only
					// neighbours that can be attacked.
					var numFriendlyNeighbours = GetFriendlyNeighbours().Count();
					// Float division followed by a clamp: 2 neighbours give 0.5, 4 or more give 1,
					// and none returns ThrowAway.
					var score = Mathf.Clamp01(numFriendlyNeighbours / NumberOfInspiredFriendsForMaxScore);

					if (score == 0)
						return UtilityCalculation.ThrowAway;

					var calc = TakeCalculation(40);

					calc.Score = score * input.Defines.Considerations.Ability.InspireScore;

					return calc;
				});
		}
	}
}
