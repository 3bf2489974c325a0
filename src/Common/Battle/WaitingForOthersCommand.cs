/*
 * Sent by the battle sync while not every client has synced: Current is the number of synced
 * clients and Total the number being waited for, for example 1 and 2.
 */
using Fennelia.Networking;

namespace SongsOfConquest.Common.Battle
{
    public class WaitingForOthersCommand : ISyncCommandContainer
    {
        public class Response : ICommandResponse
        {
            public int Current;
            public int Total;

            public Response(int current, int total)
            {
                Current = current;
                Total = total;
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
