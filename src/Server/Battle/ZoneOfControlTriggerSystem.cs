/*
 * Applies zone of control to moving troops. An enemy melee troop next to a position, and able to
 * attack into it, gets an attack of opportunity on the troop there. While registered between
 * Initialize and Dispose, CanTrigger reports whether any troop exerts control at a position.
 * TryTrigger adds one attack-of-opportunity request per such troop to the builder.
 * ExertsZoneOfControl holds the shared rule and is static, so it can be called without an
 * instance.
 */
using Fennelia.Networking.Commands;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Battle.Facade;
using System;
using System.Linq;
using UnityEngine;
using Zenject;
using IAbstractCommandResponseBuilder = Fennelia.Networking.IAbstractCommandResponseBuilder;

namespace SongsOfConquest.Server.Battle
{
	public class ZoneOfControlTriggerSystem : ITriggerSystemEntry, IInitializable, IDisposable
	{
		private ICommonBattleFacade _battleFacade;
		private ITriggerSystem _triggerSystem;

		[Inject]
		public ZoneOfControlTriggerSystem(ICommonBattleFacade battleFacade, ITriggerSystem triggerSystem)
		{
			_battleFacade = battleFacade;
			_triggerSystem = triggerSystem;
		}

		public void Initialize()
		{
			_triggerSystem.Add(this);
		}

		public void Dispose()
		{
			_triggerSystem.Remove(this);
		}

		public bool CanTrigger(int troopId, Vector2Int position)
		{
			IBattleTroopState movingTroop = _battleFacade.Troops.Get(troopId);

			// Unlike TryTrigger, this does not compare the position with a starting position, so
			// it can return true where TryTrigger adds nothing.
			return !movingTroop.IgnoresZoneOfControl && _battleFacade.Troops.All.Any(otherTroop => ExertsZoneOfControl(movingTroop, otherTroop, position, _battleFacade.Level));
		}

		public void TryTrigger(int troopId, Vector2Int position, Vector2Int startingPosition, IAbstractCommandResponseBuilder responseBuilder)
		{
			// Attacks are added only when the position equals the starting position; for any other
			// position, nothing is added.
			if (position != startingPosition)
			{
				return;
			}

			IBattleTroopState movingTroop = _battleFacade.Troops.Get(troopId);
			
			if (movingTroop.IgnoresZoneOfControl)
			{
				return;
			}

			_battleFacade.Troops.All
				.Where(otherTroop => ExertsZoneOfControl(movingTroop, otherTroop, position, _battleFacade.Level))
				.ForEach(otherTroop => responseBuilder.Add(new AttackOfOpportunityCommand.Request(otherTroop.Id, troopId)));
		}

		public static bool ExertsZoneOfControl(
			IBattleTroopState movingTroop,
			IBattleTroopState otherTroop,
			Vector2Int position, 
			ICommonBattleLevelFacade levelFacade)
		{
			// All conditions must hold. The other troop must be an alive enemy that is melee and
			// can make attacks of opportunity. The mover must neither ignore zone of control nor
			// be invulnerable. The two positions must be neighbors, and the other troop must be
			// able to melee the position from where it stands.
			return movingTroop.TeamId != otherTroop.TeamId
				&& otherTroop.GetIsAlive()
				&& otherTroop.GetIsMelee()
				&& !movingTroop.IgnoresZoneOfControl
				&& otherTroop.CanPerformAttacksOfOpportunity
				&& !movingTroop.Restrictions.Contains(BattleTroopRestriction.Invulnerable)
				&& levelFacade.AreNeighbors(otherTroop.Position.ToInt2(), position.ToInt2())
				&& levelFacade.CanMeleeFromCurrentPosition(otherTroop, position);
		}
	}
}
