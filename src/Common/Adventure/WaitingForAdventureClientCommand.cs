/*
 * Defines a sync response that carries a current and a total count. Its executor has an empty
 * body, so receiving it changes no state on either client or server.
 */
using Cysharp.Threading.Tasks;
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using Fennelia.Utilities;
using Fennelia.Utilities.Extensions;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Map;
using Zenject;

namespace SongsOfConquest.Common.Adventure
{
    public class WaitingForAdventureClientCommand : ISyncCommandContainer
    {
        public class Response : ICommandResponse
        {
            public int Current;
            public int Total;

            /// <summary>
            /// Both counts are stored exactly as given, with no range or order check.
            /// </summary>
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
