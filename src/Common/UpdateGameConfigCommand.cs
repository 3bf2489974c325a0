/*
 * Changes one game config value by path. Validation passes only on the server, and the response
 * carries the path and value through the main state queue. Each executor writes the value, then
 * republishes the whole config to the adventure facade.
 */
using Fennelia.GameConfig;
using Fennelia.Networking;
using SongsOfConquest.Common.Gamestate;
using Zenject;
namespace SongsOfConquest.Common
{
	public class UpdateGameConfigCommand : ICommandContainer
	{
		public class Request : ICommandRequest
		{
			public string Path;

			public string Value;
		}

		public class RequestValidator : AbstractCommandRequestValidator<Request>
		{
			protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
			{
				// Any validation outside the server fails.
				if (!info.isValidatingOnServer)
				{
					return AbstractCommandRequestValidator<Request>.Fail();
				}
				return AbstractCommandRequestValidator<Request>.Succeed();
			}
		}

		public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
		{
			protected override void Build(Request request, int clientID)
			{
				Add(new Response
				{
					Path = request.Path,
					Value = request.Value
				}, Fennelia.Networking.Commands.ResponseProcessType.MainStateQueue);
			}
		}

		public class Response : ICommandResponse
		{
			public string Path;

			public string Value;
		}

		public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
		{
			[InjectOptional]
			private ICommonAdventureFacade _adventureFacade;

			[Inject]
			private IGameConfig _gameConfig;

			protected override void Execute(Response response, ExecutorInfo info)
			{
				// The value is set before serializing, so the JSON sent below already holds the
				// change.
				_gameConfig.SetValue(response.Path, response.Value);
				// The facade is injected optionally; where it is not bound, only the config itself
				// changes.
				_adventureFacade?.SetGameConfig(_gameConfig.ToJsonString());
			}
		}
	}
}
