/*
 * Returns a name string for a team, given either its game state or its lobby state.
 */
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Lobby;

namespace SongsOfConquest.Client.UI
{
    
    public interface IPlatformNameManager
    {
        string GetName(ITeamState teamState);
        string GetName(ILobbyTeamState lobbyTeamState);
    }
}
