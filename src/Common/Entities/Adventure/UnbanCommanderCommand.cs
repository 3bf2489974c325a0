/*
 * Lifts a team's ban on a commander. Validation fails unless the commander is currently banned for
 * that team, then requires a server-created request validated on the server. The builder
 * broadcasts the team and commander reference, and each receiver's executor calls Unban.
 */
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using SongsOfConquest.Common.Gamestate;
using Zenject;

namespace SongsOfConquest.Common.Entities.Adventure
{
	public class UnbanCommanderCommand : ICommandContainer
	{
		public class Request : ICommandRequest
		{
			public int TeamId;
			public CommanderReference Reference;
		}

		public class RequestValidator : AbstractCommandRequestValidator<Request>
		{
			[Inject] private ICommonAdventureFacade _adventureFacade;

			protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
			{
				// A request to unban a commander who is not banned fails, so nothing is broadcast
				// for it.
				if (!_adventureFacade.Teams.IsBanned(request.TeamId, request.Reference)) {
					return Fail();
				}

				return new ValidationResult(info.isValidatingOnServer && info.isServerCreatedRequest);
			}
		}

		public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
		{
			protected override void Build(Request request, int clientID)
			{
				// Broadcast so every receiver's team state drops the ban.
				Add(new Response
						{
							TeamId = request.TeamId,
							Reference = request.Reference
						},
						ResponseProcessType.Broadcast);
			}
		}

		public class Response : ICommandResponse
		{
			public int TeamId;
			public CommanderReference Reference;
		}

		public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
		{
			[Inject] private ICommonAdventureFacade _adventureFacade;

			protected override void Execute(Response response, ExecutorInfo info)
			{
				_adventureFacade.Teams.Unban(response.TeamId, response.Reference);
			}
		}
	}
}
