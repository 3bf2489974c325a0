/*
 * Scores Magic Immunity at a flat AbilityAverageScore times MagicImmunityScore, and filters moves
 * only under high aggression. In that case the option is dropped when an enemy is already
 * attackable from the current tile. It is also dropped when the candidate position reaches no
 * enemy and is not exactly one step short of the troop's remaining moves.
 */
using System.Linq;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Battle.Facade;
using Fennelia.UtilityAI;

namespace SongsOfConquest.Common.Ai.Battle.Options
{
	public class TroopAbilityMagicImmunityOption : AbstractTroopAbilityOption
	{
		public TroopAbilityMagicImmunityOption(ICommonBattleFacade battleFacade, ICommonBattleCommandsFacade commandsFacade, ITroopAbilityUtility abilityUtility) : base(battleFacade, commandsFacade, abilityUtility)
		{
		}

		protected override TroopAbilityType Ability => TroopAbilityType.MagicImmunity;
		protected override bool UsePositionConsiderations => true;
		protected override bool UseTargetPosition => false;

		public override bool AlwaysGood => true;

		protected override void InitAbilityConsiderations()
		{
			Consider("(Magic Immunity) Use ability",
				input =>
				{
					
					var data = input.Targets.Get(Troop);
					if (data.AggressorData.HighAggression)
					{
						if (BattleFacade.Level.AllAttackableEnemiesFromPosition(Troop, Troop.Position).Any())
							return UtilityCalculation.ThrowAway;

						if (!BattleFacade.Level.AllAttackableEnemiesFromPosition(Troop, Position.Value).Any()) //Dont move if not attakcking after
						{
							// Example: with 5 moves left, a candidate 4 tiles away is kept even if
							// no enemy is attackable from it, while one 3 tiles away is discarded.
							if (input.BattleFacade.Level.Distance(Troop.Position, Position.Value) != Troop.MovesLeft - 1) //Move if want to crash into the enemy
								return UtilityCalculation.ThrowAway;
						}
					}

					var moraleScore = AbilityAverageScore;
					var calc = TakeCalculation(40);

					calc.Score = moraleScore * input.Defines.Considerations.Ability.MagicImmunityScore; //Always Good

					return calc;
				});
		}
	}
}
