/*
 * Controls adventure turns: asks whose turn it is and which client may act, tracks ready, alive
 * and in-battle flags per team, reports round number and turn data, and ends the turn.
 */
using Fennelia.Utilities;

namespace SongsOfConquest.Common
{
    public interface IAdventureTurnManager
    {
        bool IsInCurrentTurn(int teamId);
        bool IsClientAllowedToMakeTurn(int clientId);
        QueryEndTurnResult QueryEndTurn();
        void SetReadyState(int teamId, bool isReady);
        /// <summary>
        /// An optional prepared next round may be passed in; it defaults to null.
        /// </summary>
        void PerformEndTurn(AdventureRound preparedNextRound = null);
        AdventureTurn GetCurrentTurn();
        AdventureTurn GetNextTurn();
        int GetRoundNumber();
        void SetTeamAliveStatus(int teamId, bool isAlive);
        AdventureTurnTeamData GetTurnData(int teamId);
        void SetInBattleState(int teamId, bool isInBattle);
    }
}
