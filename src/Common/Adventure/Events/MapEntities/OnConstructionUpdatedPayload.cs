namespace SongsOfConquest.Common.Adventure.Events.MapEntities
{
    public class OnConstructionUpdatedPayload
    {
        /// <summary>
        /// Id of the map entity whose construction progressed.
        /// </summary>
        public int EntityId;
    }
}
