/*
 * Adds server-only commands: starting the game and forcing the listed teams' turns to end.
 */
using SongsOfConquest.Common.Gamestate.Facade;

namespace SongsOfConquest.Server.Gamestate.Facade
{
    public interface IServerCommandsFacade : ICommonCommandsFacade
    {
        void StartGame();
        void ForceEndTurn(int[] teamIDs);
    }
}
