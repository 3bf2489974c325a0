/*
 * Reports the clients that hold no team. The validator passes only on the host, and only when at
 * least one such client exists, so the response never carries an empty list. The builder applies
 * the same filter again and sends the matching ids in one response, and the response executor
 * changes no local state.
 */
namespace SongsOfConquest.Common.Lobby.Commands {
	using System.Linq;
	using Zenject;
	using Fennelia.Networking;

	public class PurgeUnassignedClientsLobbyCommand : ICommandContainer {
		public class Request : ICommandRequest {

		}

		public class RequestValidator : AbstractCommandRequestValidator<Request> {
			[Inject] private ICommonLobbyFacade _facade;

			protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info) {
				if (_facade.IsHosting && _facade.GetAllClients().Any(x => _facade.GetForClient(x).Length == 0)) {
					return Succeed();
				}
				return Fail();
			}
		}

		public class ResponseBuilder : AbstractCommandResponseBuilder<Request> {
			[Inject] private IServerLobbyFacade _facade;

			protected override void Build(Request request, int clientID) {
				// If clients 2, 5 and 7 are connected and only 5 holds no team, the response
				// carries 5.
				var clientsWithoutTeams = _facade.GetAllClients().Where(x => _facade.GetForClient(x).Length == 0);
				Add(new Response(clientsWithoutTeams.ToArray()), Fennelia.Networking.Commands.ResponseProcessType.LimitOne);
			}
		}

		public class Response : ICommandResponse {
			public int[] ClientId;

			public Response(int[] clientId) {
				this.ClientId = clientId;
			}
		}

		public class ResponseExecutor : AbstractCommandResponseExecutor<Response> {
			protected override void Execute(Response response, ExecutorInfo info) {
			}
		}
	}
}
