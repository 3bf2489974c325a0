using System;

namespace Fennelia.Networking.Commands
{
    /// <summary>
    /// What server and client command processors share: sending and validating requests and
    /// reporting executed responses.
    /// </summary>
    public interface ICommandProcessor
    {
        /// <summary>Raised before a response's executor runs on this peer.</summary>
        Action<ICommandResponse> OnResponseExecutionStarted { get; set; }

        /// <summary>Raised after a response has been executed on this peer.</summary>
        Action<ICommandResponse> OnResponseExecuted { get; set; }

        /// <summary>
        /// Checks a request on this peer without processing it.
        /// </summary>
        ValidationResult ValidateRequest(ICommandRequest request);

        /// <summary>
        /// On a client: sends the request to the server. On the server: processes it as a
        /// server-created request.
        /// </summary>
        void SendRequest(ICommandRequest request);
    }
}
