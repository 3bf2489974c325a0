/*
 * Fades a team's client camera in or out. The validator checks that the team exists and has a
 * client, and the builder sends the response only to that client. The executor passes the
 * direction, duration and camera identifier to the camera signals.
 */
using Fennelia.Networking;
using SongsOfConquest.Client.UI;
using Zenject;
namespace SongsOfConquest.Common
{
	public class FadeToBlackCommand : ICommandContainer
	{
		public class Request : ICommandRequest
		{
			public int TeamId;

			public FadeDirection Direction;

			public float Duration;

			public string CameraIdentifier;
		}

		public class RequestValidator : AbstractCommandRequestValidator<Request>
		{
			/// <summary>
			/// Failure code for a negative team id or one the team manager does not return.
			/// </summary>
			public const int NoSuchTeam = 5;

			/// <summary>
			/// Failure code when the team exists but has no client to show the fade.
			/// </summary>
			public const int NoClientsInTeam = 10;

			[Inject]
			private ITeamManager _teamManager;

			protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
			{
				// A negative id is rejected before the lookup; a non-negative id still fails if
				// Get returns null.
				if (request.TeamId < 0)
				{
					return AbstractCommandRequestValidator<Request>.Fail(NoSuchTeam);
				}
				ITeam team = _teamManager.Get(request.TeamId);
				if (team == null)
				{
					return AbstractCommandRequestValidator<Request>.Fail(NoSuchTeam);
				}
				if (!team.HasClient)
				{
					return AbstractCommandRequestValidator<Request>.Fail(NoClientsInTeam);
				}
				return AbstractCommandRequestValidator<Request>.Succeed();
			}
		}

		public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
		{
			[Inject]
			private ITeamManager _teamManager;

			protected override void Build(Request request, int clientID)
			{
				// The team id is left out of the response because delivery to this client already
				// targets the team.
				int client = _teamManager.Get(request.TeamId).Client;
				Add(new Response
				{
					Direction = request.Direction,
					Duration = request.Duration,
					CameraIdentifier = request.CameraIdentifier
				}, Fennelia.Networking.Commands.ResponseProcessType.Gameplay, client);
			}
		}

		public class Response : ICommandResponse
		{
			public FadeDirection Direction;

			public float Duration;

			public string CameraIdentifier;
		}

		public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
		{
			[Inject]
			private ICameraSignals _cameraSignals;

			protected override void Execute(Response response, ExecutorInfo info)
			{
				_cameraSignals.FadeToBlack(response.Direction, response.Duration, response.CameraIdentifier);
			}
		}
	}
}
