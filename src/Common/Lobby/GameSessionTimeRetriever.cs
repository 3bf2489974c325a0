/*
 * Reports the elapsed session time in seconds by reading the playtime counter of the adventure
 * state given at construction.
 */
using System;

namespace SongsOfConquest.Common.Lobby
{
    [Serializable]
    public class GameSessionTimeRetriever : IGameSessionTimeRetriever
    {
        readonly Gamestate.IAdventureState _adventureState;

        public GameSessionTimeRetriever(Gamestate.IAdventureState adventureState)
        {
            _adventureState = adventureState;
        }

        public int GetSecondsPassed()
        {
            return _adventureState.PlaytimeInSeconds;
        }
    }
}
