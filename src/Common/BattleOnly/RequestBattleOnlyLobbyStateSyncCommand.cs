/*
 * Lets a client ask the server for the full battle-only lobby state. Validation rejects requests
 * created by the server itself. The builder emits a local response naming the requesting client,
 * which SyncBattleOnlyLobbyStateSystem receives through OnResponseExecuted and answers by
 * compressing and sending the state.
 */
using Fennelia.Networking;
using Fennelia.Networking.Commands;

namespace SongsOfConquest.Common.BattleOnly
{
    public class RequestBattleOnlyLobbyStateSyncCommand : ISyncCommandContainer
    {
        public class Request : ICommandRequest
        {
            
        }

        public class RequestValidator : AbstractCommandRequestValidator<Request>
        {
            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
            {
                // Valid only when isServerCreatedRequest is false, so only client-originated
                // requests trigger a sync.
                return new ValidationResult(!info.isServerCreatedRequest);
            }
        }
        
        public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
        {
            protected override void Build(Request request, int clientID)
            {
                // The response is processed locally rather than broadcast; its only job is to hand
                // clientID to the server-side sync system.
                Add(new Response(clientID), ResponseProcessType.Local);
            }
        }
        
        public class Response : ICommandResponse
        {
            public int ClientToSync;
            public Response(int clientToSync)
            {
                ClientToSync = clientToSync;
            }
        }
        
        public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
        {
            protected override void Execute(Response response, ExecutorInfo info)
            {
                //no executions
            }
        }
    }
}
