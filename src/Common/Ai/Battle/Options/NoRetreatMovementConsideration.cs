/*
 * Penalises high-aggression troops for moves that increase their distance to the nearest enemy.
 * Support-style roles and staying in place are ignored. The penalty grows with the distance gained
 * plus the movement already spent this turn, as a fraction of movement speed.
 */
using System;
using System.Linq;
using Fennelia.UtilityAI;
using SongsOfConquest.Common.Battle;
using UnityEngine;

namespace SongsOfConquest.Common.Ai.Battle.Options
{
	/// <summary>
	/// This consideration will add a penalty when moving a troop away from enemies. It will not adjust the
	/// score where they are not moving at all.
	/// </summary>
	public class NoRetreatMovementConsideration : AbstractEditableConsideration<BattleDecisionInput>
	{
		protected override void AddConsideration(IAiOption<BattleDecisionInput> option, IAiPool aiPool, BattleOptionContext context)
		{
			option.Consider("Don't retreat from enemies", input =>
			{
				var targets = input.Targets.Get(context.ActingTroop);

				if (context.MoveToPosition.Value == context.ActingTroop.Position ||
				    targets.AggressorData == null ||
				    !targets.AggressorData.HighAggression)
				{
					return UtilityCalculation.Indifferent;
				}

				var role = targets.TroopRole;
				if (role is TroopRole.Supporter or TroopRole.Support or TroopRole.ArrowFodder)
				{
					return UtilityCalculation.Indifferent;
				}

				// With no enemies both minimums stay at int.MaxValue, so the check below returns
				// indifferent.
				var minCurrentDistance = int.MaxValue;
				var minFutureDistance = int.MaxValue;
				foreach (var enemy in targets.AllEnemiesOf)
				{
					var currentDistance = input.BattleFacade.Level.Distance(enemy.Position, context.ActingTroop.Position);
					var futureDistance = input.BattleFacade.Level.Distance(enemy.Position, context.MoveToPosition.Value);

					if (currentDistance < minCurrentDistance)
					{
						minCurrentDistance = currentDistance;
					}

					if (futureDistance < minFutureDistance)
					{
						minFutureDistance = futureDistance;
					}
				}

				if (minFutureDistance <= minCurrentDistance)
				{
					return UtilityCalculation.Indifferent;
				}

				var movementSpeed = context.ActingTroop.Stats.Movement.GetValue();
				var movementUsed = movementSpeed - context.ActingTroop.MovesLeft;

				// With speed 4, 4 moves left and the nearest enemy going from 2 to 4 away, the
				// value is 2 / 4 = 0.5; with 1 move left, 2 + 3 = 5 clamps to 4, giving 1.0.
				var adjustment = (float)Math.Clamp(minFutureDistance - minCurrentDistance + movementUsed, 0, movementSpeed) / movementSpeed;

				var baseScore = input.Defines.Considerations.Movement.NoRetreatScore;

				if (targets.AggressorData.HighAggression)
				{
					// Negating the defined score turns this into a penalty.
					baseScore *= -1;
				}

				return Evaluate(adjustment, aiPool, baseScore);
			});
		}
	}
}
