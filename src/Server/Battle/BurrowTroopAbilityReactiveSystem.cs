/*
 * Carries out the Burrow ability. When its activation completes, a burrow-down request is sent for
 * the troop at the chosen position and the current turn ends. When a turn starts for a troop that
 * is burrowing, a burrow-up request is sent for it. Other ability types are ignored here.
 */
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using SongsOfConquest.Common.Battle;
using UnityEngine;

namespace SongsOfConquest.Server.Battle
{
	public class BurrowTroopAbilityReactiveSystem : AbstractTroopAbilityReactiveSystem
	{
		public BurrowTroopAbilityReactiveSystem(IServerCommandProcessor commandProcessor, IServerBattleFacade battleFacade)
			: base(commandProcessor, battleFacade)
		{
		}

		protected override void HandleTroopAbilityActivationCompleted(int troopId, TroopAbilityType troopAbility, Vector2Int position)
		{
			switch (troopAbility)
			{
				case TroopAbilityType.Burrow:
					CommandProcessor.ProcessServerRequest(new BurrowDownCommand.Request
					{
						TroopId = troopId,
						TargetPosition = position,
					});
					EndCurrentTurn();
					break;
			}
		}

		protected override void HandleNewTurn(int newTurnTroopId)
		{
			IBattleTroopState battleTroop = _battleFacade.Troops.Get(newTurnTroopId);
			if (battleTroop.IsBurrowing)
			{
				CommandProcessor.ProcessServerRequest(new BurrowUpCommand.Request
				{
					TroopId = battleTroop.Id
				});
			}
		}
	}
}
