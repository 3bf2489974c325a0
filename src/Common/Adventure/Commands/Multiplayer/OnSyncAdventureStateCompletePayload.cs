namespace SongsOfConquest.Common.Adventure.Commands.Multiplayer
{
    public class OnSyncAdventureStateCompletePayload
    {
        /// <summary>
        /// Client whose adventure state sync has finished.
        /// </summary>
        public int ClientId;
    }
}
