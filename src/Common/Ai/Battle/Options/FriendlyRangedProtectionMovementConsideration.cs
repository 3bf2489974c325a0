/*
 * Scores a battle move by how well ranged allies could cover the destination against melee
 * enemies. Enemy melee troops that can path to the destination and attack within one turn add
 * their previewed average damage. Ranged allies able to shoot from where they stand, with the
 * destination inside their range, add average damage times stack size. Enemy damage minus that
 * cover becomes a share of the acting troop's stack health, and the remainder is the appeal, so
 * low expected damage scores high.
 */
using System;
using System.Linq;
using Fennelia.Pathfinding;
using Fennelia.UtilityAI;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Battle.Facade;
using SongsOfConquest.Common.Map;
using UnityEngine;

namespace SongsOfConquest.Common.Ai.Battle.Options
{
	public class FriendlyRangedProtectionMovementConsideration : AbstractEditableConsideration<BattleDecisionInput>
	{
		protected override void AddConsideration(IAiOption<BattleDecisionInput> option, IAiPool aiPool, BattleOptionContext context)
		{
			option.Consider("Friendly ranged protection", input =>
			{
				var targets = input.Targets.Get(context.ActingTroop);
				// Low-aggression troops in support or protector roles skip this consideration.
				if (targets.AggressorData.LowAggression &&
				    targets.TroopRole is TroopRole.Supporter or TroopRole.Support or TroopRole.ArrowFodder or TroopRole.Protector)
				{
					return UtilityCalculation.Indifferent;
				}

				var numEnemies = 0;
				var totalDamageFromEnemies = 0;

				var enemyMeleeUnits = targets.AllEnemiesOf.Where(x => !x.GetIsRanged());
				foreach (var enemyMelee in enemyMeleeUnits)
				{
					var movePath = input.BattleFacade.Level.PointsInPath(enemyMelee, enemyMelee.Position, context.MoveToPosition.Value);
					if (movePath.GetIsValid())
					{
						// Steps to the destination, counting the path points after the first.
						var numberOfPathPointsRequired = movePath.Length - 1;
						var enemyMeleeRange = enemyMelee.Stats.MeleeAttack.Range.GetValue().max;
						var enemyMoveSpeed = enemyMelee.Stats.Movement.GetValue();

						// Reach is movement plus maximum melee range; movement 4 and range 1
						// covers paths of up to 5 steps.
						if (numberOfPathPointsRequired <= enemyMeleeRange + enemyMoveSpeed)
						{
							var attackReach = input.BattleFacade.Troops.GetAttackPreview(
								enemyMelee, context.ActingTroop, DamageType.Melee, true);

							totalDamageFromEnemies += attackReach.DamageRange.average;
							numEnemies++;
						}
					}
				}

				if (numEnemies <= 0 || totalDamageFromEnemies <= 0)
				{
					return UtilityCalculation.Indifferent;
				}

				var rangedAllies = targets.AllAlliesOf.Where(x => x.GetIsRanged());

				var numRangedToConsider = 0;
				var totalDamageFromRangedUnits = 0;

				foreach (var rangedAlly in rangedAllies)
				{
					if (!rangedAlly.GetCanAttackRanged(false))
					{
						continue;
					}

					if (!BattleMovementOptionExtensions.CouldPerformRangedAttackIfAtPosition(rangedAlly, input.Converter, input.BattleFacade, rangedAlly.Position))
					{
						continue;
					}

					var rangedRange = rangedAlly.Stats.RangedAttack.Range.GetValue();

					var distance = input.BattleFacade.Level.Distance(rangedAlly.Position, context.MoveToPosition.Value);

					// The destination must sit one step inside the ally's range at both ends; with
					// range 2 to 6, only distances 3 to 5 pass.
					if (distance + 1 <= rangedRange.max && distance - 1 >= rangedRange.min)
					{
						var damage = rangedAlly.Stats.Damage.GetValue().average * rangedAlly.Stats.Size;

						totalDamageFromRangedUnits += damage;
						numRangedToConsider++;
					}
				}

				if (numRangedToConsider <= 0 || totalDamageFromRangedUnits <= 0)
				{
					return UtilityCalculation.Indifferent;
				}

				// lower number of damage from a melee unit if there are fewer ranged units protecting
				var damageFromMeleeUnits = (int)(totalDamageFromEnemies * Math.Min(1, (float)numRangedToConsider / numEnemies));


				// Only the share of enemy damage matched by ranged cover is offset. With 100
				// damage from 2 enemies and 1 ranged ally, that share is 50; ranged damage of 30
				// leaves 50 + max(0, 50 - 30) = 70.
				var enemyDamage = totalDamageFromEnemies - damageFromMeleeUnits +
				                  Math.Max(0, damageFromMeleeUnits - totalDamageFromRangedUnits);

				var appeal = Mathf.Clamp01(1 - PercentageOfStackHealth(context.ActingTroop, enemyDamage));

				// A clamped appeal of zero returns indifferent instead of scoring.
				if (appeal <= 0.0f)
				{
					return UtilityCalculation.Indifferent;
				}

				return Evaluate(appeal, aiPool, input.Defines.Considerations.Movement.FriendlyRangedProtectionScore);
			});
		}
	}
}
