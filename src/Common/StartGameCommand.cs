/*
 * Marks the adventure game as started. A server-created request yields a game-state response, and
 * its executor sets the facade's IsGameStarted flag.
 */
using Fennelia.Networking;
using SongsOfConquest.Common.Gamestate;
using Zenject;
namespace SongsOfConquest.Common
{
	public class StartGameCommand : ISyncCommandContainer, ICommandContainer
	{
		public class Request : ICommandRequest
		{
		}

		public class RequestValidator : AbstractCommandRequestValidator<Request>
		{
			protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
			{
				// The validation result is exactly whether the server created the request, so
				// client-sent requests fail.
				return new ValidationResult(info.isServerCreatedRequest);
			}
		}

		public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
		{
			protected override void Build(Request request, int clientID)
			{
				Add(new Response(), Fennelia.Networking.Commands.ResponseProcessType.GameState);
			}
		}

		public class Response : ICommandResponse
		{
		}

		public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
		{
			[Inject] private ICommonAdventureFacade _adventureFacade;

			protected override void Execute(Response response, ExecutorInfo info)
			{
				// Executing the response sets the flag to true; nothing here clears it.
				_adventureFacade.IsGameStarted = true;
			}
		}
	}
}
