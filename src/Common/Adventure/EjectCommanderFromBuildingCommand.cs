/*
 * Takes the commander stored in a building out and places it on the map. The validator checks turn
 * permission for client requests, then runs the static Validate chain.
 * StoreCommanderInBuildingCommand reuses that chain. The builder emits the placement response and
 * a state change back to Default, both run on client and server. The executor then clears the link
 * between building and commander and sets the new position.
 */
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Commander;
using System;
using System.Linq;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Adventure
{
	/// <summary>
	/// The purpose of this is to take the stored commander (if any) out of a building and set its position on the map.
	/// This should only be possible when the building has a commander stationed.
	/// </summary>
	public class EjectCommanderFromBuildingCommand : ICommandContainer
	{
		/// <summary>
		/// These are the error codes handed to Fail. The code reported is that of the first check
		/// that fails in Validate's order, not the lowest number.
		/// </summary>
		public const byte IsConverting = 10;
		public const byte CommanderLacksTroops = 20;
		public const byte CommanderIsDead = 30;
		public const byte StoredCommanderNotFound = 40;
		public const byte HasNoStoredCommander = 50;
		public const byte MapEntityLacksCommanderStorageComponent = 60;
		public const byte MapEntityNotFound = 70;

		public class Request : ICommandRequest
		{
			public int MapEntityId;

			public Request(int mapEntityId)
			{
				MapEntityId = mapEntityId;
			}
		}

		public class RequestValidator : AbstractCommandRequestValidator<Request>
		{
			[Inject]
			ICommonAdventureFacade _facade;

			protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
			{
				// Server-created requests skip the turn-permission check and go straight to the
				// entity checks.
				if (!info.isServerCreatedRequest)
				{
					if (!_facade.Teams.IsClientAllowedToMakeTurn(clientID))
						return Fail();
				}

				if (!Validate(_facade, request.MapEntityId, out var errorCode))
					return Fail(errorCode);

				return Succeed();
			}

			/// <summary>
			/// This is public and static so other commands can run the same checks. When the
			/// owning-team check fails, errorCode is still 0, so that failure carries code 0.
			/// </summary>
			public static bool Validate(ICommonAdventureFacade facade, int mapEntityId, out byte errorCode)
			{
				errorCode = 0;
				var owningTeamId = facade.MapEntities.GetOwningTeamId(mapEntityId);

				// An owning team of -1 means the entity has no owner. Otherwise the owner must be
				// the team whose turn it is.
				if (owningTeamId == -1 || facade.Teams.IsNotInCurrentTurn(owningTeamId) || facade.Teams.Get(owningTeamId) == null)
					return false;

				var mapEntity = facade.MapEntities.Get(mapEntityId);

				if (mapEntity == null)
				{
					errorCode = MapEntityNotFound;
					return false;
				}

				if (!mapEntity.TryGetComponent<ICommanderStorageComponent>(out var storageComponent))
				{
					errorCode = MapEntityLacksCommanderStorageComponent;
					return false;
				}

				if (!storageComponent.HasStoredCommander)
				{
					errorCode = HasNoStoredCommander;
					return false;
				}

				var storedCommander = facade.Commanders.Get(storageComponent.StoredCommanderId);

				if (storedCommander == null)
				{
					errorCode = StoredCommanderNotFound;
					return false;
				}

				// The troop check runs before the alive check. So a dead commander with no troops
				// reports CommanderLacksTroops (20), not CommanderIsDead (30).
				if (!facade.Troops.GetForCommander(storedCommander.Id).Any())
				{
					errorCode = CommanderLacksTroops;
					return false;
				}

				if (!storedCommander.IsAlive)
				{
					errorCode = CommanderIsDead;
					return false;
				}

				// Entities without a claimable component skip this check. Only a claimable entity
				// in the Convert state blocks ejection.
				if (mapEntity.TryGetComponent<IClaimableComponent>(out var claimableComponent))
				{
					if (claimableComponent.Status == MapEntityClaimState.Convert)
					{
						errorCode = IsConverting;
						return false;
					}
				}

				return true;
			}
		}

		public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
		{
			[Inject]
			ICommonAdventureFacade _facade;

			protected override void Build(Request request, int clientID)
			{
				// The builder relies on validation having already confirmed that the entity, its
				// storage component and the stored commander exist.
				var component = _facade.MapEntities.Get(request.MapEntityId).GetComponent<ICommanderStorageComponent>();
				var commander = _facade.Commanders.Get(component.StoredCommanderId);
				// The new position comes from the level's spawn point for this entity and the
				// commander's team. The state response that follows records Default as the new
				// state and the commander's current state as the old one.
				Add(new Response(request.MapEntityId, commander.Id, _facade.Level.TryGetSpawnPointForMapEntity(request.MapEntityId, commander.TeamId)), ResponseProcessType.ClientAndServer);
				Add(new ChangeCommanderInternalStateCommand.Response(commander.Id, CommanderInternalState.Default, commander.InternalState), ResponseProcessType.ClientAndServer);
			}
		}

		public class Response : ICommandResponse
		{
			public int MapEntityId;
			public int CommanderId;
			public Vector2Int NewCommanderPosition;

			public Response(int mapEntityId, int commanderId, Vector2Int newCommanderPosition)
			{
				MapEntityId = mapEntityId;
				CommanderId = commanderId;
				NewCommanderPosition = newCommanderPosition;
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
				// Both sides use -1 for "empty". They are cleared together so neither the building
				// nor the commander still points at the other.
				storageComponent.StoredCommanderId = -1;
				commander.StoredBuildingId = -1;
				commander.Position = response.NewCommanderPosition;
			}
		}
	}
}
