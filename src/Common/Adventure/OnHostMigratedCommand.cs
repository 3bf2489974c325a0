/*
 * Announces a host migration to clients, with the new host's client id and a checksum string of
 * the adventure state. Only the server may issue it. Each client that executes the response adds
 * one to the adventure facade's count of performed host migrations; the checksum is carried along
 * but not read here.
 */
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using SongsOfConquest.Common.Gamestate;
using Zenject;

namespace SongsOfConquest.Common.Adventure 
{
    public class OnHostMigratedCommand : ICommandContainer
    {
        public class Request : ICommandRequest
        {
            public int NewHostClientId;

            public string AdventureStateChecksum;

            public Request(int newHostClientId, string adventureStateChecksum)
            {
                NewHostClientId = newHostClientId;
                AdventureStateChecksum = adventureStateChecksum;
            }
        }
        
        public class RequestValidator : AbstractCommandRequestValidator<Request>
        {
            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
            {
                // Requests not created by the server fail with no specific code.
                if (!info.isServerCreatedRequest)
                    return Fail();
                
                return Succeed();
            }
        }

        public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
        {
            protected override void Build(Request request, int clientID)
            {
                // Client-only processing, so the server's own migration count is not changed by
                // this command.
                Add(new Response(request.NewHostClientId, request.AdventureStateChecksum), ResponseProcessType.Client);
            }
        }
        
        public class Response : ICommandResponse
        {
            public int NewHostClientId;

            public string AdventureStateChecksum;

            public Response(int newHostClientId, string adventureStateChecksum)
            {
                NewHostClientId = newHostClientId;
                AdventureStateChecksum = adventureStateChecksum;
            }
        }
        
        public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
        {
            [Inject] private ICommonAdventureFacade _adventureFacade;

            protected override void Execute(Response response, ExecutorInfo info)
            {
                // Counts migrations seen in this adventure, one per response.
                _adventureFacade.AmountOfPerformedHostMigrations += 1;
            }
        }
    }
}
