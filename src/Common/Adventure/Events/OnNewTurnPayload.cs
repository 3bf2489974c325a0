/*
 * Two plain data holders: one with old and new AdventureTurn values plus turn and round numbers,
 * one with a chapter flag.
 */
using SongsOfConquest.Common.Adventure.Commands;

namespace SongsOfConquest.Common.Gamestate.Facade
{
    public class OnNewTurnPayload
    {
        public AdventureTurn OldTurn;
        public AdventureTurn NewTurn;
        public int NewTurnNumber;
        public int OldRoundNumber;
        public int NewRoundNumber;
    }

    public class OnNewRoundPayload
    {
        public bool IsNewChapter;
    }
}
