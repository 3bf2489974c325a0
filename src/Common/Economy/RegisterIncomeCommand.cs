/*
 * Registers an income for a team through the command cycle. Validation passes only for
 * server-created requests whose team exists and whose unique id is not yet registered for that
 * team. The response is broadcast, and each executor registers the income with the team. A failure
 * during registration is rethrown on the server, while clients only log it and continue.
 */
using System;
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Gamestate;
using Zenject;

namespace SongsOfConquest.Common.Economy
{
	public class RegisterIncomeCommand : ICommandContainer
	{
		public class Request : IDebuggableCommandRequest
		{
			public int TeamId;
			public int UniqueId;
			public IncomeDefinition Income;
			public IncomeSourceType IncomeType;

			public Request(int teamId, int uniqueId, IncomeDefinition income, IncomeSourceType incomeType)
			{
				TeamId = teamId;
				UniqueId = uniqueId;
				Income = income;
				IncomeType = incomeType;
			}

			public string GetDebugInfo()
			{
				// Income appears through its own ToString.
				return $"TeamId: {TeamId}. UniqueId: {UniqueId}. Type: {IncomeType}. Income: {Income}.";
			}
		}

		public class RequestValidator : AbstractCommandRequestValidator<Request>
		{
			[Inject]
			private ICommonAdventureFacade _adventureFacade;

			protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
			{
				// A client-created request fails before any lookup, since the && operators
				// short-circuit the later checks.
				bool passed = info.isServerCreatedRequest;
				//Make sure the given team exists
				passed = passed && _adventureFacade.Teams.Get(request.TeamId) != null;
				//Make sure the same unique id isn't used twice for the same team, because we will never unregister it then
				passed = passed && !_adventureFacade.Teams.HasRegisteredIncome(request.TeamId, request.UniqueId);

				return new ValidationResult(passed);
			}
		}

		public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
		{
			protected override void Build(Request request, int clientID)
			{
				Add(new Response(request.TeamId, request.UniqueId, request.Income, request.IncomeType), ResponseProcessType.Broadcast);
			}
		}

		public class Response : IDebuggableCommandResponse
		{
			public int TeamId;
			public int UniqueId;
			public IncomeDefinition Income;
			public IncomeSourceType IncomeType;

			public Response(int teamId, int uniqueId, IncomeDefinition income, IncomeSourceType incomeType)
			{
				TeamId = teamId;
				UniqueId = uniqueId;
				Income = income;
				IncomeType = incomeType;
			}

			public string GetDebugInfo()
			{
				return $"TeamId: {TeamId}. UniqueId: {UniqueId}. Type: {IncomeType}. Income: {Income}.";
			}
		}

		public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
		{
			[Inject]
			private ICommonAdventureFacade _adventureFacade;

			[Inject]
			private ILog _log;

			protected override void Execute(Response response, ExecutorInfo info)
			{
				try
				{
					_adventureFacade.Teams.RegisterIncome(response.TeamId, response.UniqueId, response.Income, response.IncomeType);
				}
				catch (Exception e)
				{
					// The message keeps the exception's text but not its type or stack trace.
					string msg = $"isClient:{!info.isServer} teamId:{response.TeamId} uniqueId:{response.UniqueId} incomeType:{response.IncomeType} msg:{e.Message}";
					if (info.isServer)
					{
						throw new InvalidOperationException(msg);
					}
					// On a client the error is logged and execution continues without the income
					// being registered.
					_log.Error(msg);
				}
			}
		}
	}
}
