/*
 * Rewards ranged troops for destinations from which enemies are within attack range, and more for
 * those within deadly range.
 */
using System.Linq;
using Fennelia.UtilityAI;
using SongsOfConquest.Common.Battle;
using UnityEngine;

namespace SongsOfConquest.Common.Ai.Battle.Options
{
	public class WithinRangedAttackReach : AbstractEditableConsideration<BattleDecisionInput>
	{
		protected override void AddConsideration(IAiOption<BattleDecisionInput> option, IAiPool aiPool, BattleOptionContext context)
		{
			option.Consider("Within ranged attack reach", input =>
			{
				if (!context.ActingTroop.GetIsRanged()) return UtilityCalculation.Indifferent;

				var targets = input.Targets.Get(context.ActingTroop);
				var temp = 0;

				// Each enemy counts 1 when in range and 2 when also in deadly range.
				foreach (var enemy in targets.AllEnemiesOf)
				{
					if (input.BattleFacade.Troops.GetIsWithinAttackRange(context.ActingTroop, context.MoveToPosition.Value, enemy.Position, DamageType.Ranged))
					{
						temp++;
						if (input.BattleFacade.Troops.GetIsWithinDeadlyRange(context.ActingTroop, context.MoveToPosition.Value, enemy.Position, DamageType.Ranged))
						{
							temp++;
						}
					}
				}

				if (temp <= 0)
				{
					return UtilityCalculation.Indifferent;
				}

				// Normalised by twice the enemy count; with 3 enemies, 2 in range and 1 of those
				// deadly, the appeal is 3 / 6 = 0.5.
				var appeal = Mathf.Clamp01((float)temp / (targets.AllEnemiesOf.Count() * 2));

				return Evaluate(appeal, aiPool, input.Defines.Considerations.Movement.WithinRangedAttackReachScore);
			});
		}
	}
}
