/*
 * Holds one sync state per client id, creating it on first use.
 */
using System.Collections.Generic;

namespace SongsOfConquest.Common
{
    public class ClientSyncStateLookup : IClientSyncStateLookup
    {
        private Dictionary<int, ClientSyncState> _syncStates = new Dictionary<int, ClientSyncState>();
        
        /// <summary>
        /// Goes through GetState, so setting an unseen client also registers it.
        /// </summary>
        public void SetState(int clientId, ClientSyncStateType stateType)
        {
            GetState(clientId).StateType = stateType;
        }

        /// <summary>
        /// An unknown id gets a new NotSynchronized entry that is stored, so later calls return
        /// that same object and the result is never null.
        /// </summary>
        public ClientSyncState GetState(int clientId)
        {
            if (!_syncStates.TryGetValue(clientId, out var state))
            {
                state = new ClientSyncState()
                {
                    ClientId = clientId,
                    StateType = ClientSyncStateType.NotSynchronized
                };
                _syncStates.Add(clientId, state);
            }

            return state;
        }
    }
}
