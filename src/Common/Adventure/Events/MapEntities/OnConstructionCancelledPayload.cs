namespace SongsOfConquest.Common.Adventure.Events.MapEntities
{
    public class OnConstructionCancelledPayload
    {
        /// <summary>
        /// Id of the map entity whose construction was cancelled.
        /// </summary>
        public int EntityId;
    }
}
