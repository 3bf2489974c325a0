/*
 * Rewards low-aggression troops for moves that take them away from the nearest enemy. It does not
 * apply to siege defenders, to Striker, Protector and Charger roles, or to Default and Supporter
 * roles unless aggression is very low. Unless aggression is very low or the troop is a
 * StaticShooter, at least one enemy must threaten it this turn. Appeal is the distance gained plus
 * movement already spent, as a fraction of movement speed.
 */
using System;
using System.Linq;
using Fennelia.UtilityAI;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Server.Adventure.Map.Provider;
using UnityEngine;

namespace SongsOfConquest.Common.Ai.Battle.Options
{
	public class RetreatMovementConsideration : AbstractEditableConsideration<BattleDecisionInput>
	{
		protected override void AddConsideration(IAiOption<BattleDecisionInput> option, IAiPool aiPool, BattleOptionContext context)
		{
			option.Consider("Retreat from enemies", input =>
			{
				var targets = input.Targets.Get(context.ActingTroop);

				if (context.MoveToPosition.Value == context.ActingTroop.Position)
				{
					return UtilityCalculation.Indifferent;
				}

				if (!targets.AggressorData.LowAggression)
				{
					return UtilityCalculation.Indifferent;
				}

				if (input.BattleFacade.Level.MapType.IsSiege() &&
				    context.ActingTroop.TeamId == input.BattleFacade.Commanders.Defender.TeamId)
				{
					return UtilityCalculation.Indifferent;
				}

				switch (targets.TroopRole)
				{
					case TroopRole.Default:
					case TroopRole.Supporter:
						if (!targets.AggressorData.VeryLowAggression)
						{
							return UtilityCalculation.Indifferent;
						}

						break;
					case TroopRole.Striker:
					case TroopRole.Protector:
					case TroopRole.Charger:
						return UtilityCalculation.Indifferent;
					case TroopRole.StaticShooter:
					case TroopRole.Invalid:
					// StaticShooter, Invalid and unlisted roles go on to the checks below.
					default:
						// do nothing
						break;
				}

				// skip this for unworthy foes
				if (!targets.AggressorData.VeryLowAggression && 
				    targets.TroopRole != TroopRole.StaticShooter)
				{
					var hasThreateningEnemy = false;
					foreach (var enemy in targets.AllEnemiesOf)
					{
						var distance = 0;
						var attackRange = 0;
						var damageType = DamageType.Invalid;
						
						// A ranged enemy threatens by plain distance against its maximum range.
						if (enemy.GetIsRanged())
						{
							distance = input.BattleFacade.Level.Distance(enemy.Position, context.ActingTroop.Position);
							attackRange = enemy.Stats.RangedAttack.Range.GetValue().max;
							damageType = DamageType.Ranged;
						}
						else
						{
							// A melee enemy threatens by path steps against movement plus melee
							// range; an enemy with no valid path is skipped.
							var path = input.BattleFacade.Level.PointsInPath(enemy, enemy.Position, context.ActingTroop.Position);
							if (!path.GetIsValid())
							{
								continue;
							}
							
							distance = path.Length - 1;
							var moveSpeed = enemy.Stats.Movement.GetValue();
							var attackRange1 = enemy.Stats.MeleeAttack.Range.GetValue().max;
							
							attackRange = moveSpeed + attackRange1;
							damageType = DamageType.Melee;
						}

						if (distance <= attackRange)
						{
							var preview = input.BattleFacade.Troops.GetAttackPreview(enemy, context.ActingTroop, damageType);
							// A threat must show a minimum previewed damage above zero.
							if (preview.DamageRange.min > 0)
							{
								hasThreateningEnemy = true;
								break;
							}
						}
					}
					
					if (!hasThreateningEnemy)
					{
						return UtilityCalculation.Indifferent;
					}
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

				// Speed 5 with 2 moves left, moving from 1 to 3 away: 2 + 3 = 5, so 5 / 5 = 1.0.
				var appeal = (float)Math.Clamp(minFutureDistance - minCurrentDistance + movementUsed, 0, movementSpeed) / movementSpeed;

				var baseScore = input.Defines.Considerations.Movement.RetreatScore;

				return Evaluate(appeal, aiPool, baseScore);
			});
		}
	}
}
