/*
 * Plain data holder describing a destroyed map entity: its id, owning team id, entity type,
 * category and DestroyReason.
 */
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;

namespace SongsOfConquest.Common.Gamestate.Facade
{
    public class OnMapEntityDestroyedPayload
    {
        public int DestroyedMapEntityId;
        public int OwningTeamId;
        public AdventureMapEntities MapEntityType;
        public MapEntityCategory MapEntityCategory;
        public DestroyReason Reason;
    }
}
