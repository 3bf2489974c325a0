/*
 * Plain data holder pairing an old AdventureRound with a new one.
 */
namespace SongsOfConquest.Common.Gamestate.Facade
{
    public class OnTurnQueueUpdatedPayload
    {
        public AdventureRound OldRound;
        public AdventureRound NewRound;
    }
}
