using System;

namespace Fennelia.Networking.Commands
{
    /// <summary>
    /// A client's processor: pre-validates requests against the client's state, sends them to
    /// the server and executes the responses the server sends back.
    /// </summary>
    public interface IClientCommandProcessor : ICommandProcessor
    {
        /// <summary>Raised when a request is sent to the server.</summary>
        Action<ICommandRequest> OnRequestSent { get; set; }

        /// <summary>The id the server knows this client by.</summary>
        int ClientID { get; }

        /// <summary>
        /// Checks a request against the client's state as if the server had created it.
        /// </summary>
        ValidationResult ValidateRequestAsServer(ICommandRequest request);

        void SetProcessingMode(CommandProcessingMode mode);

        /// <summary>Average time, in milliseconds, from sending a request until the server had processed it.</summary>
        int AverageRoundTripTime { get; }

        int MaximumRoundTripTime { get; }

        int MinimumRoundTripTime { get; }

        /// <summary>Size of all requests sent so far, in kilobytes.</summary>
        int TotalSentKiloBytes { get; }

        /// <summary>
        /// Entry point for responses coming from the server.
        /// </summary>
        void ReceiveResponse(ICommandResponse response);
    }
}
