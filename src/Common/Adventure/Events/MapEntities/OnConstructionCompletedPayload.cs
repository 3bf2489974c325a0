/*
 * Plain data holder with one public entity id field and no logic.
 */
namespace SongsOfConquest.Common.Gamestate.Facade
{
    public class OnConstructionCompletedPayload
    {
        public int EntityId;
    }
}
