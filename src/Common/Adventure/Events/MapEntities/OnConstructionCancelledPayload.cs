/*
 * Plain data holder carrying a single entity id and no behavior.
 */
namespace SongsOfConquest.Common.Gamestate.Facade
{
    public class OnConstructionCancelledPayload
    {
        public int EntityId;
    }
}
