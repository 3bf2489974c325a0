namespace Fennelia.Networking.Photon
{
    /// <summary>
    /// Transport used to reach the online service. Names are matched case-insensitively against
    /// the game configuration.
    /// </summary>
    public enum NetworkProtocol
    {
        Udp = 0,
        Tcp = 1,
        WebSocket = 4,
        WebSocketSecure = 5
    }
}
