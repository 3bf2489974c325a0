using System;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Server.Gamestate;
using UnityEngine;
using UnityEngine.Serialization;

namespace SongsOfConquest.Common.Lobby
{
    [Serializable]
    public class GameSessionTimer : IGameSessionTimer
    {
        private readonly IAdventureState _adventureState;

        private int _secondsAtLoad;

        public GameSessionTimer(IAdventureState adventureState)
        {
            _adventureState = adventureState;
            // Seconds are counted from this timer's creation and added to the seconds already
            // stored in the state.
            _secondsAtLoad = (int)Time.realtimeSinceStartup;
        }
        
        public int GetSecondsPassed()
        {
            // Whole seconds only; both readings are truncated before subtracting.
            return (int)Time.realtimeSinceStartup - _secondsAtLoad + _adventureState.PlaytimeInSeconds;
        }
        
        public void StoreSecondsPassed()
        {
            // Storing folds the current run into the state and restarts the live count from zero,
            // so a later store adds only the seconds since this one.
            int playtimeBefore = _adventureState.PlaytimeInSeconds;
            _adventureState.PlaytimeInSeconds = GetSecondsPassed();
            _secondsAtLoad += _adventureState.PlaytimeInSeconds - playtimeBefore;
        }
    }
}
