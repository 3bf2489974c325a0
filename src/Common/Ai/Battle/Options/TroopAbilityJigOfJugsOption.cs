/*
 * Scores Jig of Jugs by the number of allies returned for the troop. The score reaches its maximum
 * at 7 allies for an aggressor or 5 for a defender, and is then weighted by JigOfJugsScore.
 */
using System.Linq;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Battle.Facade;
using Fennelia.UtilityAI;
using UnityEngine;

namespace SongsOfConquest.Common.Ai.Battle.Options
{
	public class TroopAbilityJigOfJugsOption : AbstractTroopAbilityOption
	{
		public TroopAbilityJigOfJugsOption(ICommonBattleFacade battleFacade, ICommonBattleCommandsFacade commandsFacade, ITroopAbilityUtility abilityUtility) : base(battleFacade, commandsFacade, abilityUtility)
		{
		}

		protected override TroopAbilityType Ability => TroopAbilityType.JigOfJugs;
		protected override bool UsePositionConsiderations => true;
		protected override bool UseTargetPosition => false;

		public override bool AlwaysGood => true;

		protected override void InitAbilityConsiderations()
		{
			Consider("(Jig of Jugs) Number of friends helped",
				input =>
				{
					var data = input.Targets.Get(Troop);
					var numAlliesHelped = BattleFacade.Troops.GetAllAlliesOf(Troop).Count();
					var maxAlliesForMaxScore = data.AggressorData.IsAggressor ? 7f : 5f;
					// Example: 4 allies give 4 / 7 ≈ 0.57 for an aggressor and 4 / 5 = 0.8 for a
					// defender. Larger counts clamp to 1, and zero allies returns ThrowAway.
					var score = Mathf.Clamp01(numAlliesHelped / maxAlliesForMaxScore);

					if (score == 0)
						return UtilityCalculation.ThrowAway;

					var calc = TakeCalculation(40);

					calc.Score = score * input.Defines.Considerations.Ability.JigOfJugsScore;

					return calc;
				});
		}
	}
}
