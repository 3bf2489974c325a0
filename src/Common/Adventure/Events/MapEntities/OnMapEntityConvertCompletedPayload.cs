
/*
 * Plain data holder with new and previous owner ids, an entity id and the prior main building
 * type.
 */
namespace SongsOfConquest.Common.Gamestate.Facade
{
    public class OnMapEntityConvertCompletedPayload
    {
        public int NewTeamId;
        public int PreviousOwnerId;
        public int EntityId;
        public AdventureMapEntities PreviousMainBuildingType;
    }
}
