/*
 * Removes one troop from the adventure state. The validator requires the troop to exist and the
 * request to be server-created or to come from a client on the troop's team. The builder first
 * queues removal of the bacterias the troop owns, then a Response carrying the troop's parent. The
 * executor uses that parent to unregister the troop from a map entity before deleting it.
 */
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Common.Adventure.Bacterias;
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using Zenject;

namespace SongsOfConquest.Common.Adventure {
    public class RemoveTroopCommand: ICommandContainer {
        public class Request: ICommandRequest {
            public int TroopId;

            public Request(int troopId) {
                TroopId = troopId;
            }
        }

        public class RequestValidator: AbstractCommandRequestValidator<Request> {
            [Inject] private ICommonAdventureFacade _adventureFacade;

            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info) {
                var troopState = _adventureFacade.Troops.Get(request.TroopId);
                if (troopState == null) {
                    return Fail();
                }

                var teamContainsClient = _adventureFacade.Teams.GetContainsClient(troopState.TeamId, clientID);

                // Server-created requests pass whatever the team check returns; client requests
                // pass only when the client belongs to the troop's team.
                return new ValidationResult(info.isServerCreatedRequest || teamContainsClient);
            }
        }

        public class ResponseBuilder: AbstractCommandResponseBuilder<Request> {
            [Inject] private ICommonAdventureFacade _adventureFacade;

            protected override void Build(Request request, int clientID) {
                var troop = _adventureFacade.Troops.Get(request.TroopId);

                // The troop's runtime type is sent as the owner type, and this request is queued
                // ahead of the removal response.
                Add(new RemoveAdventureBacteriasFromOwnerCommand.Request(request.TroopId, troop.GetType()));
                // Parent id and type are captured now because the executor runs after the troop's
                // removal is queued and needs them to clean up the parent.
                Add(new Response(request.TroopId, troop.ParentId, troop.ParentType), ResponseProcessType.SEQUENTIALLY);
            }
        }

        public class Response: ICommandResponse {
            public int TroopId;
            public int ParentId;
            public TroopParentType ParentType;

            public Response(int troopId, int parentId, TroopParentType parentType) {
                TroopId = troopId;
                ParentId = parentId;
                ParentType = parentType;
            }
        }

        public class ResponseExecutor: AbstractCommandResponseExecutor<Response> {
            [Inject] private ICommonAdventureFacade _adventureFacade;

            protected override void Execute(Response response, ExecutorInfo info) {
                // Only map entity parents keep a stored-troop registry here; a troop under a
                // commander needs only the Remove below.
                if (response.ParentType == TroopParentType.MapEntity) {
                    _adventureFacade.MapEntities.UnregisterStoredTroop(response.ParentId, response.TroopId);
                }

                _adventureFacade.Troops.Remove(response.TroopId);
            }
        }
    }
}
