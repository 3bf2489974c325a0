/*
 * Resolves a siege by looting. The validator accepts every request. The builder shows child
 * buildings and disabled build sites as destroyed and sells each child building, then destroys the
 * target entity and creates a new one of the same blueprint at the same spot for the attacker's
 * team. The response has an empty executor, so every state change comes from the follow-up
 * requests.
 */
namespace SongsOfConquest.Common.Adventure {

public class SiegeLootCommand : global::Fennelia.Networking.ICommandContainer {
	public class Response : global::Fennelia.Networking.ICommandResponse {
		public int AttackingCommanderId;
		public int MapEntityId;
	}

	public class Request : global::Fennelia.Networking.ICommandRequest {
		public Request(int attackingCommanderId, int mapEntityId) {
			AttackingCommanderId = attackingCommanderId;
			MapEntityId = mapEntityId;
		}

		public int AttackingCommanderId;
		public int MapEntityId;
	}

	public class RequestValidator : global::Fennelia.Networking.AbstractCommandRequestValidator<global::SongsOfConquest.Common.Adventure.SiegeLootCommand.Request> {
		protected override global::Fennelia.Networking.ValidationResult Validate(global::SongsOfConquest.Common.Adventure.SiegeLootCommand.Request request, int clientID, global::Fennelia.Networking.ValidationInfo info) {
			return Succeed();
		}
	}

	public class ResponseBuilder : global::Fennelia.Networking.AbstractCommandResponseBuilder<global::SongsOfConquest.Common.Adventure.SiegeLootCommand.Request> {
		[global::Zenject.InjectAttribute()]
		private global::SongsOfConquest.Server.Gamestate.IServerAdventureFacade _adventureFacade;
		protected override void Build(global::SongsOfConquest.Common.Adventure.SiegeLootCommand.Request request, int clientID) {
			global::SongsOfConquest.Common.Gamestate.ICommanderState attackingCommander = _adventureFacade.Commanders.Get(request.AttackingCommanderId);
			global::SongsOfConquest.Common.Entities.IMapEntity mapEntity = _adventureFacade.MapEntities.Get(request.MapEntityId);
			// Blueprint and position are read before the destroy request is queued, since they are
			// needed to recreate the entity afterwards.
			ushort bpid = mapEntity.BlueprintId;
			global::UnityEngine.Vector2Int position = mapEntity.Position;
			foreach (global::SongsOfConquest.Common.Entities.IMapEntity childEntity in _adventureFacade.MapEntities.GetChildEntities(request.MapEntityId)) {
				// Buildings and disabled build sites get the destroyed view, while enabled build
				// sites are left unchanged.
				if (childEntity.Category == global::SongsOfConquest.Common.Entities.MapEntityCategory.Building || (childEntity.Category == global::SongsOfConquest.Common.Entities.MapEntityCategory.BuildSite && !childEntity.IsEnabled)) {
					base.Add(new MapEntityViewTypeCommand.Request(childEntity.Id, global::SongsOfConquest.Common.Entities.ViewComponent.ViewType.Destroyed));
				}
				if (childEntity.Category == global::SongsOfConquest.Common.Entities.MapEntityCategory.Building) {
					// Only buildings are sold, each with 0.25f and Sell as the reason.
					base.Add(new global::SongsOfConquest.Common.Entities.Adventure.SellBuildingCommand.Request(childEntity.Id, 0.25f, global::SongsOfConquest.Common.Entities.Adventure.DestroyReason.Sell));
				}
			}
			base.Add(new global::SongsOfConquest.Common.Entities.Adventure.DestroyMapEntityCommand.Request(request.MapEntityId));
			// The new entity belongs to the attacking commander's team.
			base.Add(new global::SongsOfConquest.Common.Entities.Adventure.CreateAdventureMapEntityCommand.Request(bpid, position, -1, attackingCommander.TeamId));
			Add(new global::SongsOfConquest.Common.Adventure.SiegeLootCommand.Response { AttackingCommanderId = request.AttackingCommanderId, MapEntityId = request.MapEntityId }, global::Fennelia.Networking.Commands.ResponseProcessType.ServerHostAndClients);
		}
	}

	public class ResponseExecutor : global::Fennelia.Networking.AbstractCommandResponseExecutor<global::SongsOfConquest.Common.Adventure.SiegeLootCommand.Response> {
		/// <summary>
		/// Intentionally does nothing; the response only signals that the loot happened.
		/// </summary>
		protected override void Execute(global::SongsOfConquest.Common.Adventure.SiegeLootCommand.Response response, global::Fennelia.Networking.ExecutorInfo info) {
		}
	}
}

}
