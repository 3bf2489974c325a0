/*
 * Game session hooks: game or battlegrounds start, each new turn, game over with elapsed seconds,
 * reason and condition, and disconnection with error and activity lists.
 */
namespace Analytics
{
    using Fennelia.Networking;
    using SongsOfConquest.Client.Gamestate;
    using SongsOfConquest.Common;

    public interface IGameSessionEvents
    {
        void GameStarted(IGame game, IClientAdventureFacade adventureFacade);
        /// <summary>
        /// isDebug defaults to false when omitted.
        /// </summary>
        void BattlegroundsStarted(IGame game, bool isDebug = false);
        void NewTurn(IClientAdventureFacade adventureFacade);
        void GameOver(int secondsPassed, GameOverReason reason, string condition);
        void Disconnected(string reason, string[] errors, string[] activity);
        
    }
}
