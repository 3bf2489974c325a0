/*
 * Sends a music change to the client that controls a team. The validator rejects teams without a
 * client and no-change requests. The builder addresses the response to that team's client, and the
 * executor there hands the type and importance to the music manager.
 */
using Fennelia.Networking;
using Fennelia.Sound;
using Zenject;
namespace SongsOfConquest.Common
{
	public class ClientMusicCommand : ICommandContainer
	{
		public class Request : ICommandRequest
		{
			public int TeamId;

			public MusicType Type;

			public MusicImportance Importance;
		}

		public class RequestValidator : AbstractCommandRequestValidator<Request>
		{
			/// <summary>
			/// Failure code returned when the team has no client to receive the music.
			/// </summary>
			public const int NoClientsInTeam = 10;

			/// <summary>
			/// Failure code for a NoChange type, which would leave the music as it is.
			/// </summary>
			public const int NoMusicChange = 11;

			[Inject]
			private ITeamManager _teamManager;

			protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
			{
				if (!_teamManager.Get(request.TeamId).HasClient)
				{
					return AbstractCommandRequestValidator<Request>.Fail(NoClientsInTeam);
				}
				if (request.Type == MusicType.NoChange)
				{
					return AbstractCommandRequestValidator<Request>.Fail(NoMusicChange);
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
				// The response is sent only to this client id, so no other client's music changes.
				int client = _teamManager.Get(request.TeamId).Client;
				Add(new Response
				{
					Type = request.Type,
					Importance = request.Importance
				}, Fennelia.Networking.Commands.ResponseProcessType.Gameplay, client);
			}
		}

		public class Response : ICommandResponse
		{
			public MusicType Type;

			public MusicImportance Importance;
		}

		public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
		{
			[Inject]
			private IMusicManager _musicManager;

			protected override void Execute(Response response, ExecutorInfo info)
			{
				_musicManager.SetType(response.Type, response.Importance);
			}
		}
	}
}
