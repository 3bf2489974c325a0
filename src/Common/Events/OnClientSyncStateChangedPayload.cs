/*
 * Plain data holder pairing a client id with a ClientSyncStateType value.
 */
namespace SongsOfConquest.Common.Events
{
    public class OnClientSyncStateChangedPayload
    {
        public int ClientId;
        public ClientSyncStateType StateType;
    }
}
