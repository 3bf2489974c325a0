/*
 * Analytics contract for the game lifecycle: the start and end of a game, one client team's game
 * over with reason, condition and average AI turn reasoning time, and a team finishing a game
 * phase.
 */
using Fennelia.Networking;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Common.Game;

namespace Analytics.Events
{
    public interface IGameEvents
    {
        void Started(IGame game, IClientAdventureFacade adventureFacade);
        void Ended(IGame game, ICommonAdventureFacade adventureFacade);
        void ClientGameOver(IGame game, 
            IClientAdventureFacade adventureFacade,
            int teamId, 
            GameOverReason reason, 
            string condition,
            float aiAverageTurnReasoningTimeInSeconds);
        void ReportGamePhaseOver(IGame game, 
            int teamId, 
            GamePhase gamePhase,
            float aiAverageTurnReasoningTimeInSeconds);
    }
}
