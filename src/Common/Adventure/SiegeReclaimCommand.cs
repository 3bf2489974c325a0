/*
 * Resolves a siege by reclaiming the target. The validator accepts every request, and the builder
 * forwards it as a single ClaimMapEntityCommand request with the Reclaim action. There is no
 * response or executor, so all effects come from that claim command.
 */
namespace SongsOfConquest.Common.Adventure {

public class SiegeReclaimCommand : global::Fennelia.Networking.ICommandContainer {
	public class Request : global::Fennelia.Networking.ICommandRequest {
		public Request(int attackingCommanderId, int mapEntityId) {
			AttackingCommanderId = attackingCommanderId;
			MapEntityId = mapEntityId;
		}

		public int AttackingCommanderId;
		public int MapEntityId;
	}

	public class RequestValidator : global::Fennelia.Networking.AbstractCommandRequestValidator<global::SongsOfConquest.Common.Adventure.SiegeReclaimCommand.Request> {
		protected override global::Fennelia.Networking.ValidationResult Validate(global::SongsOfConquest.Common.Adventure.SiegeReclaimCommand.Request request, int clientID, global::Fennelia.Networking.ValidationInfo info) {
			return Succeed();
		}
	}

	public class ResponseBuilder : global::Fennelia.Networking.AbstractCommandResponseBuilder<global::SongsOfConquest.Common.Adventure.SiegeReclaimCommand.Request> {
		protected override void Build(global::SongsOfConquest.Common.Adventure.SiegeReclaimCommand.Request request, int clientID) {
			// Commander and entity ids are passed through unchanged.
			Add(new global::SongsOfConquest.Common.Entities.Adventure.ClaimMapEntityCommand.Request(request.AttackingCommanderId, request.MapEntityId, ClaimMapEntityAction.Reclaim));
		}
	}
}

}
