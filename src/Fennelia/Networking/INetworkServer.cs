using System;

namespace Fennelia.Networking
{
    /// <summary>
    /// The hosting side's connection to the clients, below the command framework.
    /// </summary>
    public interface INetworkServer
    {
        /// <summary>True when messages should be compressed before sending.</summary>
        bool ShouldCompressMessages { get; }

        /// <summary>Sends a raw message to every connected client.</summary>
        void SendAll(NetworkMessage message);

        /// <summary>Raised with the client id after a client left; its teams are already free.</summary>
        Action<int> onClientDisconnected { get; set; }
    }
}
