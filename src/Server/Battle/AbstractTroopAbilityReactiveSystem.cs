/*
 * Base for server systems that carry out troop abilities by reacting to executed command
 * responses. HandleResponseExecuted sends an ability-activation-complete response to the abstract
 * HandleTroopAbilityActivationCompleted and a new-round response to HandleNewRound. An end-turn
 * response goes to HandleNewTurn, but only while the battle is active. Every response, matched or
 * not, is then passed to HandleResponse. Subclasses send follow-up requests through the protected
 * helpers.
 */
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Server.ServerSystem;
using UnityEngine;

namespace SongsOfConquest.Server.Battle
{
	public abstract class AbstractTroopAbilityReactiveSystem : AbstractReactiveSystem
	{
		private IServerCommandProcessor _commandProcessor;
		protected IServerBattleFacade _battleFacade;

		protected IServerCommandProcessor CommandProcessor => _commandProcessor;

		public AbstractTroopAbilityReactiveSystem(
			IServerCommandProcessor commandProcessor,
			IServerBattleFacade facade)
		{
			_commandProcessor = commandProcessor;
			_battleFacade = facade;
		}

		public override void HandleResponseExecuted(ICommandResponse r)
		{
			switch (r)
			{
				case TroopAbilityActivationCompleteCommand.Response response:
					HandleTroopAbilityActivationCompleted(response.BattleTroopId, response.TroopAbility, response.Position);
					break;

				case NewBattleRoundCommand.Response _:
					HandleNewRound();
					break;

				case EndBattleTurnCommand.Response response:
					if (_battleFacade.IsBattleActive)
					{
						HandleNewTurn(response.NewTurnTroopId);
					}
					break;
			}

			HandleResponse(r);
		}

		protected void DeactivateTroopAbility(int troopId, TroopAbilityType type, bool wasAborted)
		{
			_commandProcessor.ProcessServerRequest(new TroopAbilityDeactivatedCommand.Request(troopId, type, wasAborted));
		}

		/// <summary>
		/// Unlike DeactivateTroopAbility, the request is not processed here but added to the given
		/// builder, so it goes out with the responses that builder collects.
		/// </summary>
		protected void DeactivateTroopAbilityUsingResponseBuilder(int troopId, TroopAbilityType type, bool wasAborted, IAbstractCommandResponseBuilder responseBuilder)
		{
			responseBuilder.Add(new TroopAbilityDeactivatedCommand.Request(troopId, type, wasAborted));
		}

		protected void EndCurrentTurn()
		{
			// Ends the turn of whatever troop the facade reports as current when this is called.
			_commandProcessor.ProcessServerRequest(new EndBattleTurnCommand.Request(_battleFacade.Troops.Current.Id, false));
		}

		protected virtual void HandleResponse(ICommandResponse r) { }
		protected virtual void HandleNewRound() { }
		protected virtual void HandleNewTurn(int newTurnTroopId) { }

		protected abstract void HandleTroopAbilityActivationCompleted(int troopId, TroopAbilityType troopAbility, Vector2Int position);
	}
}
