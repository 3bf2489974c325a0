/*
 * Penalises moves whose path sets off overwatch or spearwall reactions. Each path point is checked
 * for triggered troops, whose previewed average kills against the acting troop are summed, ranged
 * for overwatch and melee for spearwall. Expected kills over stack size give the appeal.
 */
using System.Collections.Generic;
using Fennelia.Pathfinding;
using Fennelia.UtilityAI;
using SongsOfConquest.Common.Battle;
using UnityEngine;

namespace SongsOfConquest.Common.Ai.Battle.Options
{
	public class OverwatchMovementConsideration : AbstractEditableConsideration<BattleDecisionInput>
	{
		protected override void AddConsideration(IAiOption<BattleDecisionInput> option, IAiPool aiPool, BattleOptionContext context)
		{
			option.Consider("Risk of Overwatch/Spearwall attacks", input =>
			{
				var targets = input.Targets.Get(context.ActingTroop);

				if (context.MoveToPosition == context.ActingTroop.Position)
				{
					return UtilityCalculation.Indifferent;
				}

				// Keyed by troop id so a troop triggered at several path points counts once.
				var overwatchTroops = new Dictionary<int, IBattleTroopState>();
				var spearWallTroops = new Dictionary<int, IBattleTroopState>();

				var path = input.BattleFacade.Level.PointsInPath(context.ActingTroop, context.ActingTroop.Position, context.MoveToPosition.Value);
				foreach (var node in path)
				{
					foreach (var t in input.OverwatchReactiveSystem.GetTriggeredOverwatchTroops(context.ActingTroop, node.point.ToVector2Int()))
					{
						overwatchTroops[t.Id] = t;
					}

					foreach (var t in input.OverwatchReactiveSystem.GetTriggeredSpearwallTroops(context.ActingTroop, node.point.ToVector2Int()))
					{
						spearWallTroops[t.Id] = t;
					}
				}

				var possibleDamage = 0;
				foreach (var overwatchTroop in overwatchTroops.Values)
				{
					var preview = input.BattleFacade.Troops.GetAttackPreview(overwatchTroop, context.ActingTroop, DamageType.Ranged, true, true);
					possibleDamage += preview.KillRange.average;
				}

				foreach (var spearWallTroop in spearWallTroops.Values)
				{
					var preview = input.BattleFacade.Troops.GetAttackPreview(spearWallTroop, context.ActingTroop, DamageType.Melee, true);
					possibleDamage += preview.KillRange.average;
				}

				// 10 expected kills become CeilToInt(2.5) = 3 for a melee aggressor.
				if (targets.AggressorData.IsAggressor && context.ActingTroop.GetCanAttackMelee(false) && !context.ActingTroop.GetIsRanged())
				{
					// for melee attackers, it's less risky to get overwatched
					possibleDamage = Mathf.CeilToInt(possibleDamage * 0.25f);
				}

				if (possibleDamage <= 0)
				{
					return UtilityCalculation.Indifferent;
				}

				// E.g. 3 expected kills against a stack of 12 gives 0.25; losses at or above the
				// stack size clamp to 1.
				var appeal = Mathf.Clamp01((float)possibleDamage / context.ActingTroop.Stats.Size);

				return Evaluate(appeal, aiPool, input.Defines.Considerations.Movement.OverwatchScore);
			});
		}
	}
}
