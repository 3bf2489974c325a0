/*
 * Lets the server add artifacts to the stock of a map entity that has an artifact market. The
 * validator accepts a request only if the entity exists, carries an IArtifactMarketComponent, the
 * artifact list is non-empty and the server created the request. The builder then broadcasts a
 * Response that copies the entity id and the artifact array. Each executor that receives it looks
 * the entity up and passes the array to AddArtifactsForSale.
 */
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using SongsOfConquest.Common.Gamestate;
using Zenject;

namespace SongsOfConquest.Common.Entities.Adventure
{
    public class AddArtifactsToArtifactMarketCommand : ICommandContainer
    {
        public class Request : ICommandRequest
        {
            public int MapEntityId;
            /// <summary>
            /// The artifact values to add. An empty array fails validation.
            /// </summary>
            public int[] NewArtifacts;
        }

        public class RequestValidator : AbstractCommandRequestValidator<Request>
        {
            [Inject] private ICommonAdventureFacade _adventureFacade;

            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
            {
                var mapEntity = _adventureFacade.MapEntities.Get(request.MapEntityId);
                if (mapEntity == null)
                {
                    return Fail();
                }

                if (!mapEntity.HasComponent<IArtifactMarketComponent>())
                {
                    return Fail();
                }

                if(request.NewArtifacts.Length == 0)
                {
                    return Fail();
                }

                // Clients cannot start this directly, because only requests raised by the server
                // pass.
                if (!info.isServerCreatedRequest)
                {
                    return Fail();
                }

                return Succeed();
            }
        }

        public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
        {
            protected override void Build(Request request, int clientID)
            {
                Add(new Response
                    {
                        MapEntityId = request.MapEntityId,
                        NewArtifacts = request.NewArtifacts
                    },
                    ResponseProcessType.Broadcast);
            }
        }

        public class Response : ICommandResponse
        {
            public int MapEntityId;
            public int[] NewArtifacts;
        }

        public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
        {
            [Inject] private ICommonAdventureFacade _adventureFacade;

            protected override void Execute(Response response, ExecutorInfo info)
            {
                // The executor makes no checks of its own and relies on validation having found
                // the entity and its market component.
                var building = _adventureFacade.MapEntities.Get(response.MapEntityId);
                var artifactMarket = building.GetComponent<IArtifactMarketComponent>();
                
                artifactMarket.AddArtifactsForSale(response.NewArtifacts);
            }
        }
    }
}
