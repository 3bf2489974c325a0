/*
 * An immutable value holding one AI turn report: the team, the round number, how long the turn
 * took and the game phase, all fixed when it is built.
 */
using System;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Gamestate;

namespace SongsOfConquest.Common.Ai.Adventure.Analytics
{
    public struct AiTurnReportPayload
    {
        private TimeSpan _elapsedTurnTime;
        private int _roundNumber;
        private ITeamState _team;
        private GamePhase _gamePhase;
        
        public TimeSpan ElapsedTurnTime => _elapsedTurnTime;
        public int RoundNumber => _roundNumber;
        public ITeamState Team => _team;
        public GamePhase GamePhase => _gamePhase;
        
        /// <summary>
        /// The fields can only be set here and read back through the getters. A default-constructed
        /// payload has a null team and a zero round and time.
        /// </summary>
        public AiTurnReportPayload(ITeamState team, int roundNumber, TimeSpan elapsedTurnTime, GamePhase gamePhase)
        {
            _team = team;
            _roundNumber = roundNumber;
            _elapsedTurnTime = elapsedTurnTime;
            _gamePhase = gamePhase;
        }
    }
}
