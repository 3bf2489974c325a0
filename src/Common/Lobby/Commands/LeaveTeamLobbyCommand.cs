/*
 * Removes the client from a team. The handshake must be off. Server-created requests then pass
 * with no other check. A request from a client passes only for a team that client holds and that
 * is not marked ready. The builder removes whichever client currently holds the team and emits a
 * leave response and a reset response.
 */
namespace SongsOfConquest.Common.Lobby.Commands {
	using Zenject;
	using Fennelia.Networking;

	public class LeaveTeamLobbyCommand : ICommandContainer {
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
				if (info.isServerCreatedRequest) {
					return Succeed();
				}
				// IsReadyToStart is true for any team with AI on, so a client request to leave an
				// AI-controlled team always fails here.
				if (_facade.GetTeamState(request.TeamId).IsReadyToStart) {
					return Fail();
				}
				if (_facade.GetClientForTeam(request.TeamId) != clientID) {
					return Fail();
				}
				return Succeed();
			}
		}

		public class ResponseBuilder : AbstractCommandResponseBuilder<Request> {
			[Inject] private IServerLobbyFacade _facade;

			protected override void Build(Request request, int clientID) {
				// Uses the team's current holder rather than the requester, so server-issued
				// leaves work for any team.
				_facade.LeaveTeam(request.TeamId, _facade.GetClientForTeam(request.TeamId));
				Add(new Response(request.TeamId), Fennelia.Networking.Commands.ResponseProcessType.LimitOne);
				Add(new ResetTeamLobbyCommand.Response(request.TeamId), Fennelia.Networking.Commands.ResponseProcessType.LimitOne);
			}
		}

		public class Response : ICommandResponse {
			public int TeamId;

			public Response(int teamId) {
				this.TeamId = teamId;
			}
		}

		public class ResponseExecutor : AbstractCommandResponseExecutor<Response> {
			protected override void Execute(Response response, ExecutorInfo info) {
			}
		}
	}
}
