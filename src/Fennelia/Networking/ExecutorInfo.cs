namespace Fennelia.Networking
{
    /// <summary>
    /// Tells an executor on which peer a response is being executed.
    /// </summary>
    public struct ExecutorInfo
    {
        /// <summary>
        /// True when the server's processor executes the response.
        /// </summary>
        public readonly bool isServer;

        /// <summary>
        /// True on the client that hosts the game (the master client), false on the server and on
        /// every other client.
        /// </summary>
        public readonly bool isMasterClient;

        public ExecutorInfo(bool isServer, bool isMasterClient)
        {
            this.isServer = isServer;
            this.isMasterClient = isMasterClient;
        }

        public override string ToString()
        {
            return $"isServer: {isServer}, isMasterClient: {isMasterClient}";
        }
    }
}
