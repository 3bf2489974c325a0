/*
 * Sets a client's sync stage by id and reads back a ClientSyncState.
 */
namespace SongsOfConquest.Common
{
    public interface IClientSyncStateLookup
    {
        void SetState(int clientId, ClientSyncStateType stateType);
        ClientSyncState GetState(int clientId);
    }
}
