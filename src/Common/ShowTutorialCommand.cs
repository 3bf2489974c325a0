/*
 * Shows a tutorial to one team's client. Validation always passes, and the builder addresses a
 * response with the tutorial type and forced flag to that team's client. The executor then asks
 * the tutorial manager to show it.
 */
using Fennelia.Networking;
using SongsOfConquest.Client.Menu;
using Zenject;
namespace SongsOfConquest.Common
{
	public class ShowTutorialCommand : ICommandContainer
	{
		public class Request : ICommandRequest
		{
			public int TeamId;

			public TutorialType Type;

			public bool Forced;

			public Request()
			{
			}
		}

		public class RequestValidator : AbstractCommandRequestValidator<Request>
		{
			protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
			{
				// Every request is accepted; the team is only looked up when the response is
				// built.
				return AbstractCommandRequestValidator<Request>.Succeed();
			}
		}

		public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
		{
			[Inject]
			private ITeamManager _teamManager;

			protected override void Build(Request request, int clientID)
			{
				ITeam team = _teamManager.Get(request.TeamId);
				// Only this client receives the response.
				int client = team.Client;
				Add(new Response
				{
					Type = request.Type,
					Forced = request.Forced
				}, Fennelia.Networking.Commands.ResponseProcessType.Gameplay, client);
			}
		}

		public class Response : ICommandResponse
		{
			public TutorialType Type;

			public bool Forced;
		}

		public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
		{
			[InjectOptional]
			private ITutorialManager _tutorialManager;

			protected override void Execute(Response response, ExecutorInfo info)
			{
				// The tutorial manager is injected optionally; where none is bound, executing does
				// nothing.
				_tutorialManager?.ShowTutorial(response.Type, response.Forced);
			}
		}
	}
}
