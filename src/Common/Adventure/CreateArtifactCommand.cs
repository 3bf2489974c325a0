/*
 * Server-only command that creates artifacts of given types and optionally places them. The
 * builder creates unowned artifact states through the server facade and sends them in a response
 * that every executor adds to its common artifact collection. When an owner id is set, the
 * artifacts go to that commander through pickup requests, or otherwise to the map entity's
 * artifact market.
 */
using System.Linq;
using SongsOfConquest.Common.Game;
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using SongsOfConquest.Common.Artifacts;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Server.Gamestate;
using Zenject;

namespace SongsOfConquest.Common.Adventure {
    public class CreateArtifactCommand : ICommandContainer {
        public class Request : ICommandRequest {
            public ArtifactTypes[] artifactTypes;
            /// <summary>
            /// Commander or market map entity id; -1, the default, leaves the new artifacts
            /// unowned.
            /// </summary>
            public int ownerId;

            /// <summary>
            /// Convenience form for a single artifact type.
            /// </summary>
            public Request(ArtifactTypes artifactType, int ownerId = -1) {
                artifactTypes = new [] { artifactType };
                this.ownerId = ownerId;
            }
            
            public Request(ArtifactTypes[] artifactTypes, int ownerId = -1) {
                this.artifactTypes = artifactTypes;
                this.ownerId = ownerId;
            }
        }

        public class RequestValidator : AbstractCommandRequestValidator<Request> {
            [Inject]
            private ICommonAdventureFacade _adventureFacade;
            
            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info) {

                // A non-negative owner that is not a commander must be a map entity with an
                // artifact market; owners below 0 skip this check.
                if (request.ownerId >= 0 && _adventureFacade.Commanders.Get(request.ownerId) == null) {
                    var markEnt = _adventureFacade.MapEntities.Get(request.ownerId);
                    if (markEnt == null || !markEnt.HasComponent<IArtifactMarketComponent>()) {
                        return Fail();
                    }
                }

                // Passes only for requests the server created, so clients cannot spawn artifacts.
                return new ValidationResult(info.isServerCreatedRequest);
            }
        }
        
        
        public class ResponseBuilder : AbstractCommandResponseBuilder<Request> {
            [Inject]
            private IServerAdventureFacade _serverFacade;
            
            protected override void Build(Request request, int clientID) {
                var artifacts = new ArtifactState[request.artifactTypes.Length];
                for (int i = 0; i < request.artifactTypes.Length; i++) {
                    // Created with owner -1; ownership is assigned afterwards by the pickup or
                    // market requests, not here.
                    artifacts[i] = (ArtifactState)_serverFacade.Artifacts.Create(request.artifactTypes[i], -1);
                }
                
                // The created states are sent BeforeExecute so every side has the artifacts before
                // the follow-up requests refer to their ids.
                Add(new Response {
                    artifactStates = artifacts
                }, ResponseProcessType.BeforeExecute);

                if (request.ownerId >= 0) {
                    // Commander lookup decides the destination; the validator already ensured that
                    // a non-commander owner is a market entity.
                    if (_serverFacade.Commanders.Get(request.ownerId) != null) {
                        foreach (var artifact in artifacts) {
                            Add(new PickupArtifactCommand.Request(artifact.Id, request.ownerId));
                        }
                    }
                    else {
                        // All new artifacts are listed on the market in one request.
                        Add(new AddArtifactsToArtifactMarketCommand.Request() {
                             MapEntityId   = request.ownerId,
                             NewArtifacts = artifacts.Select(a => a.Id).ToArray()
                        });
                    }
                }
            }
        }
        
        public class Response : ICommandResponse {
            public ArtifactState[] artifactStates;
        }

        public class ResponseExecutor : AbstractCommandResponseExecutor<Response> {
            [Inject]
            private ICommonAdventureFacade _facade;
            
            /// <summary>
            /// Registers each created state with this side's artifact collection.
            /// </summary>
            protected override void Execute(Response response, ExecutorInfo info) {
                foreach (var state in response.artifactStates) {
                    _facade.Artifacts.Add(state);
                }
            }
        }
    }
}
