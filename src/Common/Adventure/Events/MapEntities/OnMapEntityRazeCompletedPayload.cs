
/*
 * Plain data holder with an entity id, new and previous owner ids, and the earlier main building
 * type.
 */
namespace SongsOfConquest.Common.Gamestate.Facade
{
    public class OnMapEntityRazeCompletedPayload
    {
        public int NewTeamId;
        public int PreviousOwnerId;
        public int EntityId;
        public AdventureMapEntities PreviousMainBuildingType;
    }
}
