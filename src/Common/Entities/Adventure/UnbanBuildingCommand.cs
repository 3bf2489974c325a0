/*
 * Lifts a team's ban on a building. The validator fails unless that building is currently banned
 * for the team, then accepts only server-created requests validated on the server. The builder
 * broadcasts the team and building, and every receiver's executor calls Unban on its team state.
 */
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.LevelEditor;
using Zenject;

namespace SongsOfConquest.Common.Entities.Adventure
{
	public class UnbanBuildingCommand : ICommandContainer
	{
		public class Request : ICommandRequest
		{
			public int TeamId;
			public BuildingReference Building;
		}

		public class RequestValidator : AbstractCommandRequestValidator<Request>
		{
			[Inject] private ICommonAdventureFacade _adventureFacade;

			protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
			{
				// A building that is not banned fails validation, so a repeated unban is never
				// broadcast.
				if (!_adventureFacade.Teams.IsBanned(request.TeamId, request.Building)) {
					return Fail();
				}

				return new ValidationResult(info.isValidatingOnServer && info.isServerCreatedRequest);
			}
		}

		public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
		{
			protected override void Build(Request request, int clientID)
			{
				// Broadcast so every receiver removes the ban from its team state.
				Add(new Response
						{
							TeamId = request.TeamId,
							Building = request.Building,
						},
						ResponseProcessType.Broadcast);
			}
		}

		public class Response : ICommandResponse
		{
			public int TeamId;
			public BuildingReference Building;
		}

		public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
		{
			[Inject] private ICommonAdventureFacade _adventureFacade;

			protected override void Execute(Response response, ExecutorInfo info)
			{
				_adventureFacade.Teams.Unban(response.TeamId, response.Building);
			}
		}
	}
}
