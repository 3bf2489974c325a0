/*
 * Stores a commander inside a building that has commander storage. Client requests need turn
 * permission. If the building is occupied, the same commander is rejected and the current occupant
 * must pass the eject checks. Finally, the building's owner must be in the current turn. The
 * builder ejects any occupant first, hides the commander and links it to the building.
 */
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Commander;
using Zenject;

namespace SongsOfConquest.Common.Adventure
{
	public class StoreCommanderInBuildingCommand : ICommandContainer
	{
		public class Request : ICommandRequest
		{
			public int CommanderId;
			public int MapEntityId;

			public Request(int commanderId, int mapEntityId)
			{
				CommanderId = commanderId;
				MapEntityId = mapEntityId;
			}
		}

		public class RequestValidator : AbstractCommandRequestValidator<Request>
		{
			[Inject]
			ICommonAdventureFacade _facade;

			protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
			{
				if (!info.isServerCreatedRequest)
				{
					if (!_facade.Teams.IsClientAllowedToMakeTurn(clientID))
						return Fail();
				}

				var mapEntity = _facade.MapEntities.Get(request.MapEntityId);

				// A map entity with no storage component cannot hold a commander, so the request
				// fails.
				if (!mapEntity.TryGetComponent<ICommanderStorageComponent>(out var storageComponent))
					return Fail();

				if (storageComponent.HasStoredCommander)
				{
					// Storing the commander that is already inside is rejected, which keeps a
					// request from ejecting and re-storing the same one.
					if (storageComponent.StoredCommanderId == request.CommanderId)
						return Fail();

					// In an occupied building the occupant will be ejected, so its eject checks
					// must pass. Their byte code, such as CommanderLacksTroops, is the one
					// returned.
					if (!EjectCommanderFromBuildingCommand.RequestValidator.Validate(_facade, request.MapEntityId,
						out var errorCode))
						return Fail(errorCode);
				}

				var owningTeamId = _facade.MapEntities.GetOwningTeamId(request.MapEntityId);
				// An unowned entity (-1) fails, as does a building whose owner is not in the
				// current turn.
				return new ValidationResult(owningTeamId != -1 && _facade.Teams.IsInCurrentTurn(owningTeamId));
			}
		}

		public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
		{
			[Inject]
			ICommonAdventureFacade _facade;

			protected override void Build(Request request, int clientID)
			{
				var mapEntity = _facade.MapEntities.Get(request.MapEntityId);

				// The eject request is added before the store responses, so an occupant is swapped
				// out before the new commander goes in.
				if (mapEntity.GetComponent<ICommanderStorageComponent>().HasStoredCommander)
				{
					var ejectCommander = new EjectCommanderFromBuildingCommand.Request(request.MapEntityId);
					Add(ejectCommander);
				}

				var commander = _facade.Commanders.Get(request.CommanderId);
				// The commander's state becomes Hidden, and the response keeps its current state
				// as the previous one. The eject command later sets it back to Default.
				var changeInternalState = new ChangeCommanderInternalStateCommand.Response(
					request.CommanderId,
					CommanderInternalState.Hidden,
					commander.InternalState);
				Add(changeInternalState, ResponseProcessType.ClientAndServer);
				var response = new Response(request.CommanderId, request.MapEntityId);
				Add(response, ResponseProcessType.ClientAndServer);
			}
		}

		public class Response : ICommandResponse
		{
			public int CommanderId;
			public int MapEntityId;

			public Response(int commanderId, int mapEntityId)
			{
				CommanderId = commanderId;
				MapEntityId = mapEntityId;
			}
		}

		public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
		{
			[Inject]
			ICommonAdventureFacade _facade;

			protected override void Execute(Response response, ExecutorInfo info)
			{
				var mapEntity = _facade.MapEntities.Get(response.MapEntityId);
				var commander = _facade.Commanders.Get(response.CommanderId);
				var storageComponent = mapEntity.GetComponent<ICommanderStorageComponent>();
				// Both sides of the link are set. EjectCommanderFromBuildingCommand's executor
				// clears the same two fields back to -1.
				storageComponent.StoredCommanderId = commander.Id;
				commander.StoredBuildingId = response.MapEntityId;
			}
		}
	}
}
