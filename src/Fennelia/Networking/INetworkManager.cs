using System;
using Fennelia.Utilities;

namespace Fennelia.Networking
{
    /// <summary>
    /// The connection to the game service.
    /// </summary>
    public interface INetworkManager
    {
        /// <summary>Raised with each message the network layer logs.</summary>
        Action<string> onLog { get; set; }

        /// <summary>The latest errors, oldest first.</summary>
        string[] recentErrors { get; }

        /// <summary>Tries to rejoin the current game; completes with the outcome.</summary>
        Async<ConnectionResult> Reconnect();
    }
}
