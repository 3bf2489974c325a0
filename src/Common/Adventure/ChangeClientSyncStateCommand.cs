/*
 * Applies one sync state to a group of clients. The executor walks the response's client id list
 * and records the single shared State for each id in the injected sync state lookup, so every
 * listed client ends up in the same state.
 */
using System.Collections.Generic;
using Fennelia.Networking;
using SongsOfConquest;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Commands;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Server.Gamestate;
using Zenject;





namespace SongsOfConquest.Common.Adventure
{
    public class ChangeClientSyncStateCommand : ISyncCommandContainer
    {
        public class Response : ICommandResponse
        {
            /// <summary>
            /// Every id in this list gets the same State; an empty list leaves the lookup
            /// unchanged.
            /// </summary>
            public List<int> SyncingClients;
            public ClientSyncStateType State;

            public Response(List<int> syncingClients, ClientSyncStateType state)
            {
                SyncingClients = syncingClients;
                State = state;
            }
        }

        public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
        {
            [Inject]
            private IClientSyncStateLookup _syncStateLookup;
            
            protected override void Execute(Response response, ExecutorInfo info)
            {
                foreach (int clientId in response.SyncingClients)
                {
                    _syncStateLookup.SetState(clientId, response.State);
                }
            }
        }
    }
}
