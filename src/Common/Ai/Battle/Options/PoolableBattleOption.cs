/*
 * Battle option that draws its considerations from a pool and combines them additively and
 * multiplicatively. Consider and ConsiderAsync take a pooled Consideration and reinitialise it
 * with the function and a debug name. Score skips indifferent considerations, returns zero if any
 * remaining one has a zero multiplier, and otherwise multiplies the sum of base scores by the
 * product of multipliers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Fennelia.UtilityAI;
using SongsOfConquest.Common.Ai.Debug;
using SongsOfConquest.Common.Ai.Options;
using SongsOfConquest.Common.Details;
using UnityEngine;

namespace SongsOfConquest.Common.Ai.Battle.Options
{
	public abstract class PoolableBattleOption : PoolableOption<BattleDecisionInput>, IAiOptionDebugDetails
	{
		public override IAiConsideration Consider(string description, Func<BattleDecisionInput, UtilityCalculation> func = null)
		{
			var consideration = Take<Consideration>();
			consideration.Reinitialize(func);
			consideration.DebugName = description;
			return consideration;
		}

		public override IAiConsideration ConsiderAsync(string description, Func<BattleDecisionInput, Action<UtilityCalculation>, IEnumerator> func)
		{
			var consideration = Take<Consideration>();
			consideration.Reinitialize(func);
			consideration.DebugName = description;
			return consideration;
		}

		public override float Score
		{
			get
			{
				var anyConsiderationsUsed = false;
				var anyConsiderationIsIndifferent = false;
				// Holds the non-indifferent considerations with a non-zero multiplier.
				var multipliers = new List<IAiConsideration>(Considerations.Count);
				foreach (var consideration in Considerations)
				{
					if (!consideration.IsIndifferent)
					{
						anyConsiderationsUsed = true;
						if (!anyConsiderationIsIndifferent)
						{
							if (consideration.Multiplier == 0.0f)
							{
								// Multiplicative equations won't change their score, regardless of the base scores/addition values.
								anyConsiderationIsIndifferent = true;
							}
							else
							{
								multipliers.Add(consideration);
							}
						}
					}
				}

				if (!anyConsiderationsUsed)
				{
					UnityEngine.Debug.LogWarning($"No valid scores from any consideration to use when calculating end score for option");
					return 0.0f;
				}

				if (anyConsiderationIsIndifferent)
				{
					return 0.0f;
				}

				// Base 2 with multiplier 0.5 and base 3 with multiplier 0.8 give (2 + 3) * 0.4 =
				// 2.0.
				var sum = 0.0f;
				var product = 1.0f;
				foreach (var valueBonus in multipliers)
				{
					sum += valueBonus.BaseScore;
					product *= valueBonus.Multiplier;
				}

				return sum * product;
			}
		}
		/// <summary>
		/// In Product mode, evaluation stops at the first non-indifferent zero multiplier, since
		/// Score would then be zero anyway.
		/// </summary>
		protected override bool BreakEarly(IAiConsideration consideration) => 
			Mode == OptionCalculationMode.Product && 
			!consideration.IsIndifferent && 
			consideration.Multiplier == 0.0f;

		public IDetails DebugDetails => new AdditiveScoreAiDebugDetails(Name, this);
	}
}
