namespace Fennelia.Networking.Commands
{
    /// <summary>
    /// How a client's processor handles responses that arrive from the server.
    /// </summary>
    public enum CommandProcessingMode
    {
        /// <summary>Responses wait in arrival order and are executed on the next tick.</summary>
        Queued = 0,

        /// <summary>Responses are executed as soon as they arrive.</summary>
        Immediate = 1
    }
}
