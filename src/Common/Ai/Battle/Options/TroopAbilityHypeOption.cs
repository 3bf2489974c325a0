/*
 * Scores Hype at a flat AbilityAverageScore times the HypeScore weight, but first rules moves out
 * by aggression tier. Very high aggression always discards the option. High aggression keeps it
 * only for a move that ends able to attack when no enemy was attackable from the current tile.
 */
using System.Linq;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Battle.Facade;
using SongsOfConquest.Common.Bacterias;
using Fennelia.UtilityAI;
using UnityEngine;


namespace SongsOfConquest.Common.Ai.Battle.Options
{
	public class TroopAbilityHypeOption : AbstractTroopAbilityOption
	{
		public TroopAbilityHypeOption(ICommonBattleFacade battleFacade, ICommonBattleCommandsFacade commandsFacade, ITroopAbilityUtility abilityUtility) : base(battleFacade, commandsFacade, abilityUtility)
		{
		}

		protected override TroopAbilityType Ability => TroopAbilityType.Hype;
		protected override bool UsePositionConsiderations => true;
		protected override bool UseTargetPosition => false;

		public override bool AlwaysGood => true;

		protected override void InitAbilityConsiderations()
		{
			Consider("(Hype) Use ability",
				input =>
				{
					BattleTargetDecisionInput.Data data = input.Targets.Get(Troop);
					if (data.AggressorData.VeryHighAggression)
						return UtilityCalculation.ThrowAway;

					// Under high aggression, attackable enemies are checked both from the current
					// tile and from the candidate Position. Every other tier skips both checks.
					if (data.AggressorData.HighAggression)
					{
						if (BattleFacade.Level.AllAttackableEnemiesFromPosition(Troop, Troop.Position).Any())
							return UtilityCalculation.ThrowAway;

						if (!BattleFacade.Level.AllAttackableEnemiesFromPosition(Troop, Position.Value).Any()) //Dont move if not attakcking after
							return UtilityCalculation.ThrowAway;
					}

					var calc = TakeCalculation(40);

					var moraleScore = AbilityAverageScore;

					calc.Score = moraleScore * input.Defines.Considerations.Ability.HypeScore; //Always Good
					return calc;
				});
		}
	}
}
