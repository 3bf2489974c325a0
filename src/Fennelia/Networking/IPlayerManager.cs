using System;

namespace Fennelia.Networking
{
    /// <summary>
    /// The players connected to the current game.
    /// </summary>
    public interface IPlayerManager
    {
        /// <summary>This side's own player: the client's player, or the host's on the server.</summary>
        IPlayer LocalPlayer { get; }

        IPlayer[] All { get; }

        /// <summary>The player with the client id, or null.</summary>
        IPlayer Get(int clientId);

        /// <summary>Raised when a player leaves the game.</summary>
        Action<IPlayer> OnPlayerDisconnected { get; set; }
    }
}
