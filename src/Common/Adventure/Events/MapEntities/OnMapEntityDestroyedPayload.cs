using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Entities;

namespace SongsOfConquest.Common.Adventure.Events.MapEntities
{
    public class OnMapEntityDestroyedPayload
    {
        /// <summary>
        /// Owner, type and category of the removed entity, and why it was destroyed.
        /// </summary>
        public int DestroyedMapEntityId;
        public int OwningTeamId;
        public AdventureMapEntities MapEntityType;
        public MapEntityCategory MapEntityCategory;
        public DestroyReason Reason;
    }
}
