/*
 * Moves an assigned artifact from one commander to another on the same team. The validator
 * requires the following: the artifact and both commanders exist, the commanders differ and share
 * a team, and they are adjacent, either directly or through an interaction point of the building
 * where one of them is stored. It also requires that the inventory's TryGive reports Success, that
 * the old owner can unequip the artifact, and that the client is allowed to act for the old
 * owner's team. The builder calls TryGive again and broadcasts the change entries it returns,
 * which the executor then applies field by field to each artifact.
 */
using Fennelia.Networking;
using Fennelia.Utilities;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Gamestate;
using System.Linq;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Adventure
{
	public class GiveArtifactCommand : ICommandContainer
	{
		public class Request : ICommandRequest
		{
			public int NewOwnerId;
			public int ArtifactId;
			public InventorySlot TargetSlot;
			public int PositionIndex;

			public Request(int newOwnerId, int artifactId, InventorySlot targetSlot, int positionIndex)
			{
				this.NewOwnerId = newOwnerId;
				this.ArtifactId = artifactId;
				this.TargetSlot = targetSlot;
				this.PositionIndex = positionIndex;
			}
		}

		public class RequestValidator : AbstractCommandRequestValidator<Request>
		{
			[Inject]
			ICommonAdventureFacade _adventureFacade;

			[Inject]
			IArtifactInventory _inventory;

			[Inject]
			IBacteriaLookup _bacteriaLookup;

			protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
			{
				var artifact = _adventureFacade.Artifacts.Get(request.ArtifactId);
				if (artifact == null)
					return Fail();
				if (!artifact.IsAssigned)
					return Fail();

				var oldOwner = _adventureFacade.Commanders.Get(artifact.OwnerId);
				if (oldOwner == null)
					return Fail();
				var newOwner = _adventureFacade.Commanders.Get(request.NewOwnerId);
				if (newOwner == null)
					return Fail();

				if (oldOwner.Id == newOwner.Id)
					return Fail();

				if (oldOwner.IsStoredInBuilding())
				{
					// When the old owner is stored in a building, the new owner must stand next to
					// one of that building's interaction points; the next branch applies the same
					// rule the other way round.
					if(!_adventureFacade.MapEntities.GetInteractionPoints(oldOwner.TeamId, oldOwner.StoredBuildingId).Any(ip => _adventureFacade.Level.AreNeighbors(ip, newOwner.Position)))
						return Fail();
				}
				else if(newOwner.IsStoredInBuilding())
				{
					if(!_adventureFacade.MapEntities.GetInteractionPoints(oldOwner.TeamId, newOwner.StoredBuildingId).Any(ip => _adventureFacade.Level.AreNeighbors(ip, oldOwner.Position)))
						return Fail();
				}
				else
				{
					if (!_adventureFacade.Level.AreNeighbors(oldOwner.Position, newOwner.Position))
						return Fail();
				}
				if (oldOwner.TeamId != newOwner.TeamId)
					return Fail();
				// A placement that the inventory refuses fails before the unequip rules are
				// checked, so such a request gets the plain failure rather than
				// CantGiveBecauseOfCommand.
				if (_inventory.TryGive(request.NewOwnerId, request.ArtifactId, request.TargetSlot, request.PositionIndex).response != ArtifactInventoryResponse.Success)
					return Fail();

				// The unequip check receives the old owner's current troops, so whether the
				// artifact can be given depends on the army that commander leads right now.
				var unEquipResult = artifact.CanUnequip(_bacteriaLookup, oldOwner, _adventureFacade.Troops.GetForCommander(oldOwner.Id));

				if (!unEquipResult.CanUnequip)
				{
					// Returns CantGiveBecauseOfCommand, so the client can tell this refusal apart
					// from a plain failure.
					return Fail(CantGiveBecauseOfCommand);
				}

				var oldOwnerTeam = _adventureFacade.Teams.Get(oldOwner.TeamId);
				bool isAIPlayer = oldOwnerTeam.IsAiPlayer();
				return new ValidationResult(isAIPlayer || info.isServerCreatedRequest || _adventureFacade.Teams.GetContainsClient(oldOwnerTeam.Id, clientID));
			}
		}

		public const byte CantGiveBecauseOfCommand = 10;

		public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
		{
			[Inject]
			IArtifactInventory _inventory;
			[Inject]
			ICommonAdventureFacade _adventureFacade;
			[Inject]
			IBacteriaLookup _bacteriaLookup;

			protected override void Build(Request request, int clientID)
			{
				// The builder recomputes the transfer here instead of reusing the validator's
				// result; the change entries from this call are the only thing the executor
				// applies.
				var result = _inventory.TryGive(request.NewOwnerId, request.ArtifactId, request.TargetSlot, request.PositionIndex);

				var response = new Response()
				{
					Changes = result.changes
				};
				// ExecuteOnAll sends the changes to every participant, so every copy of the game
				// state applies them.
				Add(response, Fennelia.Networking.Commands.ResponseProcessType.ExecuteOnAll);

				// The resort commands are added after the response, so they are queued behind the
				// transfer.
				var resortCommands = ArtifactStateExtensions.ResortFormationIndexes(request.ArtifactId, _adventureFacade, _bacteriaLookup);
				foreach (var command in resortCommands)
					Add(command);
			}
		}

		public class Response : ICommandResponse
		{
			public ArtifactInventoryResult.Entry[] Changes;
		}

		public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
		{
			[Inject]
			ICommonAdventureFacade _adventureFacade;

			protected override void Execute(Response response, ExecutorInfo info)
			{
				foreach (var entry in response.Changes)
				{
					var artifact = _adventureFacade.Artifacts.Get(entry.artifactId);
					if (artifact == null)
					{
						// A missing artifact is logged and skipped, while the remaining entries
						// are still applied.
						Debug.LogError(string.Format("Artifact with Id {0} was null when trying to give it to new owner: {1}! Cannot perform change!", entry.artifactId, entry.newOwnerCommanderId));
						continue;
					}
					artifact.EquippedInSlot = entry.slot;
					artifact.PositionIndex = entry.positionIndex;
					// An entry with a negative owner id changes only the slot and position and
					// leaves the current owner in place.
					if (entry.newOwnerCommanderId >= 0)
						artifact.OwnerId = entry.newOwnerCommanderId;
				}
			}
		}
	}
}
