/*
 * Lets the host remove another client from a team. The validator passes only when the handshake is
 * off and the local side is hosting. The request must come from the local client or the server,
 * and the host must not be marked ready. The team must have a client, and that client must not be
 * the host. The builder reads the team's client before calling KickTeam, so the response names the
 * client who held the team, and it then emits a reset response for the team.
 */
namespace SongsOfConquest.Common.Lobby.Commands {
	using Zenject;
	using Fennelia.Networking;
	using Fennelia.Networking.Commands;

	public class KickTeamLobbyCommand : ICommandContainer {
		public class Request : ICommandRequest {
			public int TeamId;

			public Request(int teamId) {
				this.TeamId = teamId;
			}
		}

		public class RequestValidator : AbstractCommandRequestValidator<Request> {
			[Inject] private ICommonLobbyFacade _facade;

			protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info) {
				if (_facade.HandshakeState != LobbyHandshakeState.Off) {
					return Fail();
				}
				// A negative result is treated as meaning the team has no client.
				var teamClientId = _facade.GetClientForTeam(request.TeamId);
				if (_facade.IsHosting
					&& (clientID == _facade.LocalClientId || info.isServerCreatedRequest)
					&& !_facade.LocalIsReady
					&& teamClientId >= 0
					&& teamClientId != _facade.LocalClientId) {
					return Succeed();
				}
				return Fail();
			}
		}

		public class ResponseBuilder : AbstractCommandResponseBuilder<Request> {
			[Inject] private IServerLobbyFacade _facade;

			protected override void Build(Request request, int clientID) {
				var teamClientId = _facade.GetClientForTeam(request.TeamId);
				_facade.KickTeam(request.TeamId);
				Add(new Response(request.TeamId, teamClientId), ResponseProcessType.LimitOne);
				Add(new ResetTeamLobbyCommand.Response(request.TeamId), ResponseProcessType.LimitOne);
			}
		}

		public class Response : ICommandResponse {
			public int KickedClient;
			public int TeamId;

			public Response(int teamId, int kickedClient) {
				this.TeamId = teamId;
				this.KickedClient = kickedClient;
			}
		}

		public class ResponseExecutor : AbstractCommandResponseExecutor<Response> {
			protected override void Execute(Response response, ExecutorInfo info) {
			}
		}
	}
}
