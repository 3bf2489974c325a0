/*
 * Plain data holder with one public client id field and no behavior.
 */
namespace SongsOfConquest.Common.Gamestate.Facade
{
    public class OnSyncAdventureStateCompletePayload
    {
        public int ClientId;
    }
}
