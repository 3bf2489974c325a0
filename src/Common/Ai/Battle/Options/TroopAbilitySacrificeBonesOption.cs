/*
 * Scores Sacrifice Bones with two considerations: how far the troop's team is outnumbered in
 * living melee troops, and how large the troop's stack is. Each consideration has its own case
 * that throws the option away. AlwaysGood is false for this option.
 */
using System;
using System.Linq;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Battle.Facade;
using Fennelia.UtilityAI;
using UnityEngine;

namespace SongsOfConquest.Common.Ai.Battle.Options
{
	public class TroopAbilitySacrificeBonesOption : AbstractTroopAbilityOption
	{
		private const Int32 MinStackSize = 3;
		private const Int32 StackSizeForMaxScore = 20; //Minimum troops in stack to count as "too many"

		public TroopAbilitySacrificeBonesOption(ICommonBattleFacade battleFacade, ICommonBattleCommandsFacade commandsFacade, ITroopAbilityUtility abilityUtility) : base(battleFacade, commandsFacade, abilityUtility)
		{
		}

		protected override TroopAbilityType Ability => TroopAbilityType.SacrificeBones;
		protected override bool UsePositionConsiderations => true;
		protected override bool UseTargetPosition => false;

		public override bool AlwaysGood => false;

		protected override void InitAbilityConsiderations()
		{
			Consider("(Sacrifice Bones) Numeric melee inferiority",
				input =>
				{
					Int32 unitsOnTeam = 0;
					Int32 unitsOnOtherTeams = 0;

					foreach (IBattleTroopState t in BattleFacade.Troops.All.Where(t => t.GetIsAlive() && t.GetIsMelee()))
					{
						if (t.TeamId == Troop.TeamId)
							unitsOnTeam++;
						else
							unitsOnOtherTeams++;
					}

					// The ratio of enemy living melee troops to our own. When our team has no
					// melee troops, the raw enemy count is used instead.
					var numericInferiority = unitsOnTeam > 0 ? (Single) unitsOnOtherTeams / unitsOnTeam : unitsOnOtherTeams;

					if (numericInferiority <= 1)
						return UtilityCalculation.ThrowAway;

					// Example: 6 enemy melee troops against 4 of ours give a ratio of 1.5 and a
					// score of 0.5. Equal numbers or fewer enemies were already discarded above.
					var inferiorityScore = Mathf.Clamp01(numericInferiority - 1f); //reduce 1f down to 0f to start at 0% inferiority, up to a maximum of 1f at 100% inferiority
					if (inferiorityScore == 0)
						return UtilityCalculation.Indifferent;

					var calc = TakeCalculation(40);

					calc.Score = inferiorityScore * input.Defines.Considerations.Ability.SacrificeBonesNumericMeleeInferiorityScore;

					return calc;
				});
			Consider("(Sacrifice Bones) Stack size",
				input =>
				{
					if (Troop.Stats.Size < MinStackSize)
						return UtilityCalculation.ThrowAway;

					// The score works out to (size - 2) / 18: size 3 gives about 0.06, size 11
					// gives 0.5, and size 20 or more gives 1.
					var numTroopsScore = Mathf.Clamp01((Troop.Stats.Size - MinStackSize + 1) / (StackSizeForMaxScore - (Single)MinStackSize + 1f));
					if (numTroopsScore == 0)
						return UtilityCalculation.Indifferent;

					var calc = TakeCalculation(40);

					calc.Score = numTroopsScore * input.Defines.Considerations.Ability.SacrificeBonesStackSizeScore;

					return calc;
				});
		}
	}
}
