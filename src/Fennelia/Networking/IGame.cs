using System;
using Fennelia.Networking.Games;

namespace Fennelia.Networking
{
    /// <summary>
    /// The game session this process takes part in: the local client, the server when this
    /// process hosts, the players and the session's properties.
    /// </summary>
    public interface IGame
    {
        IClient client { get; }

        /// <summary>The hosting side, or null when another process hosts or it was disposed.</summary>
        IServer server { get; }

        bool isHosting { get; }

        /// <summary>True when the game runs through the online service.</summary>
        bool isOnline { get; }

        IGameProperties properties { get; }

        NetworkRegion region { get; }

        /// <summary>The code other players join the game with.</summary>
        string gameCode { get; }

        INetworkPlayer[] AllPlayers { get; }

        /// <summary>The player with the client id, or null.</summary>
        INetworkPlayer GetNetworkPlayer(int clientId);

        /// <summary>Recent connection events, oldest first.</summary>
        string[] GetNetworkActivityLog();

        /// <summary>Shuts the hosting side down; server becomes null.</summary>
        void DisposeServer();

        /// <summary>Raised with a cause and a debug message when the local client loses the game.</summary>
        Action<string, string> onGameDisconnected { get; set; }

        Action<INetworkPlayer> onPlayerJoined { get; set; }

        Action<INetworkPlayer> onPlayerLeft { get; set; }

        /// <summary>Raised with the new server (or null) when the hosting side changes.</summary>
        Action<IServer> OnServerChanged { get; set; }
    }
}
