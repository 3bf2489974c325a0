namespace SongsOfConquest.Common.Adventure.Events
{
    public class OnCommanderRemovedPayload
    {
        public int CommanderId;
        /// <summary>
        /// WasKilled tells a death apart from any other removal.
        /// </summary>
        public bool WasKilled;
    }
}
