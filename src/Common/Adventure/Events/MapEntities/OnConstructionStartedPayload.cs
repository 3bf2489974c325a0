/*
 * Plain data holder carrying one entity id; it has no methods.
 */
namespace SongsOfConquest.Common.Gamestate.Facade
{
    public class OnConstructionStartedPayload
    {
        public int EntityId;
    }
}
