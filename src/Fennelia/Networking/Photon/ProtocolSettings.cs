namespace Fennelia.Networking.Photon
{
    /// <summary>
    /// Transport settings for the connection to the online service.
    /// </summary>
    public class ProtocolSettings
    {
        public NetworkProtocol Protocol = NetworkProtocol.Tcp;

        public bool UseAlternativePorts;

        /// <summary>Milliseconds between two time pings.</summary>
        public int TimePingInterval = 1000;

        public override string ToString()
        {
            return $"{Protocol}, alternative ports: {UseAlternativePorts}, ping every {TimePingInterval} ms";
        }
    }
}
