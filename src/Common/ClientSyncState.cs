/*
 * Pairs a client id with its current synchronization state.
 */
namespace SongsOfConquest.Common
{
    public class ClientSyncState
    {
        public int ClientId;
        public ClientSyncStateType StateType;
    }
}
