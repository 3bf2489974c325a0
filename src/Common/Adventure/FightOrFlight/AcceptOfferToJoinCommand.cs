/*
 * Handles a player accepting another commander's offer to join. The validator recomputes the
 * fight-or-flight outcome for the two commanders and accepts the request only when that outcome is
 * a join the attacking team can afford. The response builder recomputes the outcome and, for a
 * paid join, queues a gold withdrawal. It then sends a response that runs on client and server,
 * and that response marks the joining commander with the attacking commander's team.
 */
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using Zenject;

namespace SongsOfConquest.Common.Adventure.FightOrFlight
{
	public class AcceptOfferToJoinCommand : ICommandContainer
	{
		public class Request : ICommandRequest
		{
			public int AttackingCommanderId;
			public int JoiningCommanderId;

			public Request(int attackingCommanderId, int joiningCommanderId)
			{
				AttackingCommanderId = attackingCommanderId;
				JoiningCommanderId = joiningCommanderId;
			}
		}

		public class RequestValidator : AbstractCommandRequestValidator<Request>
		{
			[Inject]
			private ICommonAdventureFacade _adventureFacade;

			protected override ValidationResult Validate(
				Request request,
				int clientID,
				ValidationInfo info)
			{
				// Requests created by the server skip this check, while client requests must come
				// from a client allowed to act this turn.
				if (!info.isServerCreatedRequest)
				{
					if (!_adventureFacade.Teams.IsClientAllowedToMakeTurn(clientID))
						return Fail();
				}

				var attackingCommander = _adventureFacade.Commanders.Get(request.AttackingCommanderId);
				var joiningCommander = _adventureFacade.Commanders.Get(request.JoiningCommanderId);

				if (attackingCommander == null || joiningCommander == null)
					return Fail();

				// Only the team taking the current turn may accept a join.
				if (!_adventureFacade.Teams.IsInCurrentTurn(attackingCommander.TeamId))
					return Fail();

				(var result, var cost) = _adventureFacade.FightOrFlight(attackingCommander, joiningCommander);

				// Any outcome other than the two join results rejects the request.
				if (result != FightOrFlightResult.JoinForFree && result != FightOrFlightResult.JoinForGold)
					return Fail();

				// The attacking team must be able to pay the whole cost returned with the outcome.
				if (!_adventureFacade.Teams.Get(attackingCommander.TeamId).Resources.CanAffordCost(cost))
					return Fail();

				return Succeed();
			}
		}

		public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
		{
			[Inject]
			private ICommonAdventureFacade _adventureFacade;

			protected override void Build(Request request, int clientID)
			{
				var attackingCommander = _adventureFacade.Commanders.Get(request.AttackingCommanderId);
				var joiningCommander = _adventureFacade.Commanders.Get(request.JoiningCommanderId);
				(var fightOrFlight, var explicitCost) = _adventureFacade.FightOrFlight(attackingCommander, joiningCommander);

				// Only the gold part of the cost is withdrawn here, charged to the attacking team
				// as an army expense.
				if (fightOrFlight == FightOrFlightResult.JoinForGold)
				{
					var withdrawGoldRequest =
						new WithdrawResourceCommand.Request(attackingCommander.TeamId, 
							ResourceType.Gold, 
							explicitCost.GetAmount(ResourceType.Gold),
							WithdrawResourceCommand.ExpenseType.Army);
					Add(withdrawGoldRequest);
				}

				Add(new Response(request.AttackingCommanderId, request.JoiningCommanderId), ResponseProcessType.ClientAndServer);
			}
		}

		public class Response : ICommandResponse
		{
			public int AttackingCommanderId;
			public int JoiningCommanderId;

			public Response(int attackingCommanderId, int joiningCommanderId)
			{
				AttackingCommanderId = attackingCommanderId;
				JoiningCommanderId = joiningCommanderId;
			}
		}

		public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
		{
			[Inject]
			private ICommonAdventureFacade _adventureFacade;

			protected override void Execute(Response response, ExecutorInfo info)
			{
				var attackingCommander = _adventureFacade.Commanders.Get(response.AttackingCommanderId);
				var joiningCommander = _adventureFacade.Commanders.Get(response.JoiningCommanderId);
				// This executor changes only this field on the joining commander.
				joiningCommander.NeutralHostileJoiningTeam = attackingCommander.TeamId;
			}
		}
	}
}
