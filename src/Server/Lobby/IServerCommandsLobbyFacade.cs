using System;
using SongsOfConquest.Common.Lobby;
using Zenject;

namespace SongsOfConquest.Server.Lobby
{
    /// <summary>
    /// Server side of the lobby commands: requests are validated and processed on the server
    /// itself. It hooks into the server command processor on Initialize and unhooks on Dispose.
    /// </summary>
    public interface IServerCommandsLobbyFacade : ICommonCommandsLobbyFacade, IInitializable, IDisposable
    {
    }
}
