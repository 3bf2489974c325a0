/*
 * Broadcasts a special effect at a map cell. Every request passes validation, and the builder
 * copies the effect type and cell into the response unchanged. Each executor converts the cell to
 * a world position and fires the effect signal with the type. Executors missing either optional
 * injection do nothing.
 */
using UnityEngine;

namespace SongsOfConquest.Common {
	using Fennelia.Networking;
	using Zenject;
	using SongsOfConquest.Client.View.Effects;
	using SongsOfConquest.Common.Gamestate;

	public class PlaySpecialEffectCommand : ICommandContainer {
		public class Request : ICommandRequest {
			public ushort Type;
			public Vector2Int Location;
		}

		public class RequestValidator : AbstractCommandRequestValidator<Request> {
			protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info) => Succeed();
		}

		public class ResponseBuilder : AbstractCommandResponseBuilder<Request> {
			[Inject] private ITeamManager _teamManager;

			protected override void Build(Request request, int clientID) {
				Add(new Response() { Type = request.Type, Location = request.Location });
			}
		}

		public class Response : ICommandResponse {
			public ushort Type;
			public Vector2Int Location;
		}

		public class ResponseExecutor : AbstractCommandResponseExecutor<Response> {
			[InjectOptional] private SpecialAffectSignals _specialEffectSignals;
			[InjectOptional] private ICommonAdventureFacade _facade;

			protected override void Execute(Response response, ExecutorInfo info) {
				// Both dependencies are optional injections, so the response becomes a no-op
				// wherever either is unbound.
				if (_specialEffectSignals == null || _facade == null) {
					return;
				}
				// Converts the grid cell to a world position through the level before signalling.
				var pos3 = _facade.Level.PointToWorld(response.Location.ToInt2());
				_specialEffectSignals.Signal(response.Type, pos3);
			}
		}
	}
}
