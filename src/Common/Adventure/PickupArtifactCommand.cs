/*
 * Gives an artifact to a commander on the server's behalf. The validator rejects client-made
 * requests and any pickup the inventory reports as other than Success. The builder then adds a
 * Response that sets the owner. It follows that with a RearrangeArtifactCommand response carrying
 * the slot changes from a second TryPickup call, this time made with the owning team's AI flag.
 * The executor only assigns ownership and clears the slot; placement comes from those rearrange
 * changes.
 */
using Fennelia.Networking;
using Fennelia.Networking.Commands;

using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using Zenject;

namespace SongsOfConquest.Common.Adventure
{
    public class PickupArtifactCommand : ICommandContainer
    {
        public class Request : ICommandRequest
        {
            public int OwnerId;
            public int ArtifactId;

            /// <summary>
            /// OwnerId defaults to -1 when only the artifact is given.
            /// </summary>
            public Request(int artifactId, int ownerId = -1)
            {
                ArtifactId = artifactId;
                OwnerId = ownerId;
            }
        }

        public class RequestValidator : AbstractCommandRequestValidator<Request>
        {
            [Inject]
            private IArtifactInventory _inventory;

            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
            {
                if (!info.isServerCreatedRequest)
                {
                    return new ValidationResult(false);
                }
                // Validation calls TryPickup with the AI flag set to false, while the builder
                // passes the team's real flag. The two calls can therefore differ for AI teams.
                return new ValidationResult(_inventory.TryPickup(request.OwnerId, request.ArtifactId, false).response == ArtifactInventoryResponse.Success);
            }
        }

        public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
        {
            [Inject]
            private IArtifactInventory _inventory;
            [Inject]
            private ICommonAdventureFacade _facade;

            protected override void Build(Request request, int clientID)
            {
                IArtifactState state = _facade.Artifacts.Get(request.ArtifactId);
                // DidChangeOwner is read before the executor runs, so it is true when the artifact
                // already had an owner before this pickup. A missing artifact state gives false.
                Add(new Response
                {
                    OwnerId = request.OwnerId,
                    ArtifactId = request.ArtifactId,
                    DidChangeOwner = state != null && state.IsAssigned
                });
                // The owning team is found through the commander named by OwnerId, and its AI
                // status decides how TryPickup places the artifact.
                int teamID = _facade.Commanders.Get(request.OwnerId).TeamId;
                ITeamState team = _facade.Teams.Get(teamID);
                bool isAi = team.IsAiPlayer();
                ArtifactInventoryResult result = _inventory.TryPickup(request.OwnerId, request.ArtifactId, isAi);
                Add(new RearrangeArtifactCommand.Response
                {
                    Changes = result.changes
                });
            }
        }

        public class Response : ICommandResponse
        {
            public int OwnerId;
            public int ArtifactId;
            public bool DidChangeOwner;
        }

        public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
        {
            [Inject]
            private ICommonAdventureFacade _facade;

            protected override void Execute(Response response, ExecutorInfo info)
            {
                IArtifactState artifactState = _facade.Artifacts.Get(response.ArtifactId);
                // Ownership is set and the slot cleared here. The artifact's final slot and
                // position come from the RearrangeArtifactCommand response added after this one.
                artifactState.OwnerId = response.OwnerId;
                artifactState.EquippedInSlot = InventorySlot.None;
            }
        }
    }
}
