namespace Fennelia.Networking
{
    /// <summary>
    /// The server's player manager; its LocalPlayer is the hosting client's player.
    /// </summary>
    public class ServerPlayerManager : PlayerManager, IServerPlayerManager
    {
        public ServerPlayerManager(NetworkPlayerRegistry registry) : base(registry, null)
        {
        }
    }
}
