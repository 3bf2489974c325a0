/*
 * Gives a flat bonus to a siege defender that stays put at a chokepoint. A chain of guards returns
 * indifferent unless the troop is on the defending team in a siege, is not moving, has allies, and
 * a blackboard object marks its team as siege defender. Its position must also touch at least two
 * regions, an enemy must share a room with it, no ally may share a room with any enemy, and some
 * ally must share its room. Only then is full appeal 1.0 passed to Evaluate.
 */
using Fennelia.UtilityAI;
using SongsOfConquest.Regions;
using SongsOfConquest.Server.Adventure.Map.Provider;
using System.Linq;
using UnityEngine;

namespace SongsOfConquest.Common.Ai.Battle.Options
{
	/// <summary>
	/// This considerations adds a bonus score to staying at a position instead of moving. This does not apply if the troop is being asked to move somewhere specific.
	/// </summary>
	public class IsBlockingSiegeEntranceMovementConsideration : AbstractEditableConsideration<BattleDecisionInput>
	{
		protected override void AddConsideration(IAiOption<BattleDecisionInput> option, IAiPool aiPool, BattleOptionContext context)
		{
			option.Consider("Is blocking siege entrance", input =>
			{
				if (context.ActingTroop.TeamId != input.BattleFacade.Teams.DefendingTeam.Id)
				{
					return UtilityCalculation.Indifferent;
				}

				if (!input.BattleFacade.Level.MapType.IsSiege())
				{
					return UtilityCalculation.Indifferent;
				}

				// A null destination is unequal to the position, so it also returns indifferent.
				if (context.MoveToPosition != context.ActingTroop.Position) { return UtilityCalculation.Indifferent; }

				var allied = input.BattleFacade.Troops.GetAllAlliesOf(context.ActingTroop);

				if (!allied.Any())
				{
					return UtilityCalculation.Indifferent;
				}

				var isDefender = input.Blackboard.GetObjects<IsSiegeDefenderBlackboardObject>()
					.FirstOrDefault(o => o.TeamId == context.ActingTroop.TeamId);

				if (isDefender == null || !isDefender.IsSiegeDefender)
				{
					return UtilityCalculation.Indifferent;
				}
			
				var regionsForTroop = input.GetRegionsForTroop(context.ActingTroop);

				// Only troops whose position yields two or more regions can be blocking.
				if (regionsForTroop.Count() < 2)
				{
					return UtilityCalculation.Indifferent;
				}
				
				var enemies = input.Targets.Get(context.ActingTroop);

				var enemyWithinRegion = false;
				foreach (var enemy in enemies.AllEnemiesOf)
				{
					if (input.IsInSameRoom(context.ActingTroop, enemy))
					{
						enemyWithinRegion = true;
						break;
					}
				}

				if (!enemyWithinRegion)
				{
					return UtilityCalculation.Indifferent;
				}

				// If any ally already shares a room with an enemy, the entrance is not being held
				// by this troop alone, so the bonus is dropped.
				foreach (var ally in allied)
				{
					foreach (var enemy in enemies.AllEnemiesOf)
					{
						if (input.IsInSameRoom(ally, enemy))
						{
							return UtilityCalculation.Indifferent;
						}
					}
				}
				
				var alliedWithinRegion = false;
				foreach (var ally in allied)
				{
					if (input.IsInSameRoom(context.ActingTroop, ally))
					{
						alliedWithinRegion = true;
						break;
					}
				}

				if (!alliedWithinRegion)
				{
					return UtilityCalculation.Indifferent;
				}

				return Evaluate(1.0f, aiPool, input.Defines.Considerations.Movement.IsBlockingSiegeEntranceScore);
			});
		}
	}
}
