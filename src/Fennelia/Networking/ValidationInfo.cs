namespace Fennelia.Networking
{
    /// <summary>
    /// Tells a validator who made the request and where it is being checked.
    /// </summary>
    public struct ValidationInfo
    {
        /// <summary>
        /// True when the server itself created the request (client id -1), false for requests sent
        /// by a client.
        /// </summary>
        public bool isServerCreatedRequest;

        /// <summary>
        /// True when the server's processor runs the check, false for a client's local pre-check.
        /// </summary>
        public readonly bool isValidatingOnServer;

        public ValidationInfo(bool isServerCreatedRequest, bool isValidatingOnServer)
        {
            this.isServerCreatedRequest = isServerCreatedRequest;
            this.isValidatingOnServer = isValidatingOnServer;
        }

        public override string ToString()
        {
            return $"isServerCreatedRequest: {isServerCreatedRequest}, isValidatingOnServer: {isValidatingOnServer}";
        }
    }
}
