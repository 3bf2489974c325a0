/*
 * Plain data holder pairing a joining commander id with a receiving commander id.
 */
namespace SongsOfConquest.Common.Gamestate.Facade
{
    public class DisbandJoiningHostileCommanderPayload
    {
        public int JoiningCommanderId;
        public int ReceivingCommanderId;
    }
}
