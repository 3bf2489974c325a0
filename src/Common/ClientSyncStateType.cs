/*
 * Client sync stages, from NotSynchronized at 0 through Synchronizing to Synchronized.
 */
namespace SongsOfConquest.Common
{
    public enum ClientSyncStateType
    {
        NotSynchronized = 0,
        Synchronizing,
        Synchronized,
    }

}
