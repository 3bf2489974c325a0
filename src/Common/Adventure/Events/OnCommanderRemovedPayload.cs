/*
 * Plain data holder with a commander id and a WasKilled flag.
 */
namespace SongsOfConquest.Common.Gamestate.Facade
{
    public class OnCommanderRemovedPayload
    {
        public int CommanderId;
        public bool WasKilled;
    }
}
