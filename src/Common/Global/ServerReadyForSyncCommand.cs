/*
 * Defines a sync command whose response holds no data and whose executor does nothing, so the
 * command carries nothing beyond its arrival.
 */
using Fennelia.Networking;

namespace SongsOfConquest.Common.Global
{
    public class ServerReadyForSyncCommand : ISyncCommandContainer
    {
        public class Response : ICommandResponse
        {
            public Response()
            {
            }
        }
        
        public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
        {
            protected override void Execute(Response response, ExecutorInfo info)
            {
            }
        }
    }
}
