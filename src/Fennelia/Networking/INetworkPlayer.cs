namespace Fennelia.Networking
{
    /// <summary>
    /// A connected player as the network session sees it.
    /// </summary>
    public interface INetworkPlayer
    {
        /// <summary>The player's client id in this session.</summary>
        int id { get; }

        /// <summary>The player's display name in the session.</summary>
        string name { get; }

        /// <summary>The player's platform user id as text, or null when unknown.</summary>
        string userID { get; }

        /// <summary>True for the player that hosts the session.</summary>
        bool isServer { get; }
    }
}
