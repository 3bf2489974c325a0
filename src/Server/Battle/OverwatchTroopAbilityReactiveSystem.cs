/*
 * Tracks troops that have taken an Overwatch or Spearwall stance and makes them strike enemies
 * that move within reach. Completing either activation records the troop id and ends the turn.
 * When that troop's own next turn begins, the stance is deactivated as aborted, and leaving the
 * battle clears both lists. Between Initialize and Dispose the system is registered with the
 * trigger system. There it answers CanTrigger for a troop at a position, and in TryTrigger it adds
 * a validated attack and both deactivations to the builder for each troop that reacts.
 */
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Battle.Facade;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Server.Battle
{
	public class OverwatchTroopAbilityReactiveSystem : AbstractTroopAbilityReactiveSystem, IOverwatchTroopAbilityReactiveSystem, ITriggerSystemEntry, IInitializable, IDisposable
	{
		private ITriggerSystem _triggerSystem;
		private List<int> _troopsWithOverwatch = new List<int>();
		private List<int> _troopsWithSpearwall = new List<int>();

		[Inject]
		public OverwatchTroopAbilityReactiveSystem(IServerCommandProcessor commandProcessor, IServerBattleFacade battleFacade, ITriggerSystem triggerSystem)
			: base(commandProcessor, battleFacade)
		{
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

		protected override void HandleTroopAbilityActivationCompleted(int troopId, TroopAbilityType troopAbility, Vector2Int position)
		{
			switch (troopAbility)
			{
				case TroopAbilityType.Overwatch:
					_troopsWithOverwatch.Add(troopId);
					EndCurrentTurn();
					break;

				case TroopAbilityType.Spearwall:
					_troopsWithSpearwall.Add(troopId);
					EndCurrentTurn();
					break;
			}
		}

		/// <summary>
		/// A stance that reaches its owner's next turn has not fired, since firing removes the
		/// troop from the list, so it is deactivated with the aborted flag set.
		/// </summary>
		protected override void HandleNewTurn(int newTurnTroopId)
		{
			if (_troopsWithOverwatch.Contains(newTurnTroopId))
			{
				DeactivateTroopAbility(newTurnTroopId, TroopAbilityType.Overwatch, true);
				_troopsWithOverwatch.Remove(newTurnTroopId);
			}
			
			if (_troopsWithSpearwall.Contains(newTurnTroopId))
			{
				DeactivateTroopAbility(newTurnTroopId, TroopAbilityType.Spearwall, true);
				_troopsWithSpearwall.Remove(newTurnTroopId);
			}
		}

		public override void HandleBattleExit()
		{
			_troopsWithOverwatch.Clear();
			_troopsWithSpearwall.Clear();
		}

		/// <summary>
		/// A troop on both lists attacks with Overwatch. If validation fails, nothing is added and
		/// the troop keeps its stance, so it can still react to a later position.
		/// </summary>
		private void FinalizeAttack(int walkingTroop, int attackingTroop, IAbstractCommandResponseBuilder responseBuilder)
		{
			ICommandRequest request;
			if (_troopsWithOverwatch.Contains(attackingTroop))
			{
				request = new OverwatchAttackCommand.Request(attackingTroop, walkingTroop);
			}
			else
			{
				request = new SpearwallAttackCommand.Request(attackingTroop, walkingTroop);
			}

			if (CommandProcessor.ValidateRequest(request, -1).success)
			{
				responseBuilder.Add(request);

				// After an attack, the troop is removed from both lists and both deactivations are
				// added, whichever stance it held.
				_troopsWithOverwatch.Remove(attackingTroop);
				_troopsWithSpearwall.Remove(attackingTroop);
				DeactivateTroopAbilityUsingResponseBuilder(attackingTroop, TroopAbilityType.Overwatch, false, responseBuilder);
				DeactivateTroopAbilityUsingResponseBuilder(attackingTroop, TroopAbilityType.Spearwall, false, responseBuilder);
			}
		}

		/// <summary>
		/// Returns false outside an active battle. Otherwise it returns true when at least one
		/// Overwatch or Spearwall troop would react to the interactor at this position.
		/// </summary>
		public bool CanTrigger(int interactorId, Vector2Int position)
		{
			if (!_battleFacade.IsBattleActive)
			{
				return false;
			}

			IBattleTroopState target = _battleFacade.Troops.Get(interactorId);

			return GetTriggeredOverwatchTroops(target, position).Any()
				|| GetTriggeredSpearwallTroops(target, position).Any();
		}

		public void TryTrigger(int interactorId, Vector2Int position, Vector2Int startingPosition, IAbstractCommandResponseBuilder responseBuilder)
		{
			IBattleTroopState target = _battleFacade.Troops.Get(interactorId);

			// Overwatch matches come before Spearwall matches. The full list is built before any
			// attack, so removals made in FinalizeAttack do not change which troops are visited.
			List<IBattleTroopState> triggeredTroops = GetTriggeredOverwatchTroops(target, position).ToList();
			triggeredTroops.AddRange(GetTriggeredSpearwallTroops(target, position));

			foreach (IBattleTroopState troop in triggeredTroops)
			{
				FinalizeAttack(interactorId, troop.Id, responseBuilder);
			}
		}

		public IEnumerable<IBattleTroopState> GetTriggeredOverwatchTroops(IBattleTroopState target, Vector2Int position)
		{
			return _troopsWithOverwatch.Select(id => _battleFacade.Troops.Get(id)).Where(t => CanShootWithOverwatch(t, target, position));
		}

		public IEnumerable<IBattleTroopState> GetTriggeredSpearwallTroops(IBattleTroopState target, Vector2Int position)
		{
			return _troopsWithSpearwall.Select(id => _battleFacade.Troops.Get(id)).Where(t => CanAttackWithSpearwall(t, target, position));
		}

		/// <summary>
		/// A null troop state and troops on the target's team never shoot.
		/// </summary>
		private bool CanShootWithOverwatch(IBattleTroopState overwatchTroop, IBattleTroopState target, Vector2Int position)
		{
			if (overwatchTroop == null || overwatchTroop.TeamId == target.TeamId)
			{
				return false;
			}

			int deadlyRange = overwatchTroop.Stats.RangedAttack.DeadlyRange.GetValue();
			int distance = _battleFacade.Level.Distance(overwatchTroop.Position, position);
			
			// Shoots only when 0 <= distance <= deadly range. With a deadly range of 4, a distance
			// of 4 triggers and a distance of 5 does not; a negative distance from the level is
			// rejected.
			if (distance > deadlyRange)
			{
				return false;
			}

			return distance >= 0;
		}

		private bool CanAttackWithSpearwall(IBattleTroopState spearwallTroop, IBattleTroopState target, Vector2Int position)
		{
			if (spearwallTroop == null || spearwallTroop.TeamId == target.TeamId)
			{
				return false;
			}

			// The spearwall troop must be able to melee the entered position without moving from
			// where it stands.
			return _battleFacade.Level.CanMeleeFromCurrentPosition(spearwallTroop, position);
		}
	}
}
