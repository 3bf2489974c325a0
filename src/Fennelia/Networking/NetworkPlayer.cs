/*
 * One connected client of the local session, seen as a player. Its client id is fixed, while the
 * display name and user id can be set later. isServer asks the owning registry for the host on
 * every read, so it follows the channel's current master client.
 */
namespace Fennelia.Networking
{
    /// <summary>
    /// A player connected to the local session.
    /// </summary>
    public class NetworkPlayer : IPlayer, INetworkPlayer
    {
        private readonly NetworkPlayerRegistry _registry;

        public int ClientID { get; }
        public string Name { get; set; }
        public string userID { get; set; }

        /// <summary>No add-on ownership is known for local players.</summary>
        public int Addons => 0;

        /// <summary>
        /// id and name only pass ClientID and Name on to the interfaces, so setting Name also
        /// changes name.
        /// </summary>
        public int id => ClientID;

        public string name => Name;

        public bool isServer => _registry.HostClientId == ClientID;

        public NetworkPlayer(NetworkPlayerRegistry registry, int clientId, string name, string userId)
        {
            _registry = registry;
            ClientID = clientId;
            Name = name;
            userID = userId;
        }

        public override string ToString()
        {
            return $"Player {ClientID} ({Name})";
        }
    }
}
