/*
 * Plain data holder with a single public entity id and no behavior.
 */
namespace SongsOfConquest.Common.Gamestate.Facade
{
    public class OnConstructionUpdatedPayload
    {
        public int EntityId;
    }
}
