/*
 * Server-side holder for a loaded adventure state that lobby code can set and read.
 */
using SongsOfConquest.Common.Gamestate.Global;

namespace SongsOfConquest.Common.Lobby
{
    public class ServerLobbyCache : IServerLobbyCache
    {
        public AdventureState LoadedState { get; set; }
    }
}
