/*
 * Resolves one-shot troop abilities once their activation completes. An ability whose definition
 * is in a summon category is only deactivated before the turn ends; no effect request is sent for
 * it here. Each listed attack or effect ability sends its own request, then its deactivation, then
 * ends the current turn. Ability types not covered are left untouched.
 */
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Battle;
using UnityEngine;

namespace SongsOfConquest.Server.Battle
{
	public class OneShotTroopAbilityReactiveSystem : AbstractTroopAbilityReactiveSystem
	{
		private ITroopAbilityUtility _troopAbilityUtility;

		public OneShotTroopAbilityReactiveSystem(IServerCommandProcessor commandProcessor, IServerBattleFacade battleFacade, ITroopAbilityUtility troopAbilityUtility)
			: base(commandProcessor, battleFacade)
		{
			_troopAbilityUtility = troopAbilityUtility;
		}

		protected override void HandleTroopAbilityActivationCompleted(int troopId, TroopAbilityType troopAbility, Vector2Int position)
		{
			TroopAbilityCategory category = _troopAbilityUtility.GetAbilityDefinition(troopAbility).Category;

			// This check runs before the switch, so a summon ability never reaches the cases
			// below, whatever its type.
			if (category == TroopAbilityCategory.SummonMapEntity || category == TroopAbilityCategory.SummonTroop)
			{
				DeactivateTroopAbility(troopId, troopAbility, false);
				EndCurrentTurn();
				return;
			}

			switch (troopAbility)
			{
				case TroopAbilityType.FaeyFire:
					CommandProcessor.ProcessServerRequest(new FaeyFireCommand.Request
					{
						AttackerId = troopId,
					});
					DeactivateTroopAbility(troopId, troopAbility, false);
					EndCurrentTurn();
					break;

				// Unlike the other cases, the turn is not ended here; only the wait request and
				// the deactivation are sent.
				case TroopAbilityType.Wait:
					CommandProcessor.ProcessServerRequest(new WaitBattleTurnCommand.Request());
					DeactivateTroopAbility(troopId, troopAbility, false);
					break;

				case TroopAbilityType.Bombard:
					CommandProcessor.ProcessServerRequest(new BombardCommand.Request
					{
						AttackerId = troopId,
						TargetPosition = position,
					});
					DeactivateTroopAbility(troopId, troopAbility, false);
					EndCurrentTurn();
					break;

				case TroopAbilityType.DrainEssence:
					CommandProcessor.ProcessServerRequest(new DrainEssenceCommand.Request
					{
						TroopId = troopId,
					});
					DeactivateTroopAbility(troopId, troopAbility, false);
					EndCurrentTurn();
					break;

				case TroopAbilityType.TangleShout:
					CommandProcessor.ProcessServerRequest(new TangleShoutCommand.Request
					{
						TroopId = troopId,
					});
					DeactivateTroopAbility(troopId, troopAbility, false);
					EndCurrentTurn();
					break;

				case TroopAbilityType.BullRush:
					CommandProcessor.ProcessServerRequest(new BullRushCommand.Request
					{
						TroopId = troopId,
					});
					DeactivateTroopAbility(troopId, troopAbility, false);
					EndCurrentTurn();
					break;
			}
		}
	}
}
