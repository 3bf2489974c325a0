using System;

namespace Fennelia.Networking.Commands
{
    /// <summary>
    /// The authoritative processor: validates requests, builds their responses, executes them on
    /// the server and sends them to the clients.
    /// </summary>
    public interface IServerCommandProcessor : ICommandProcessor
    {
        /// <summary>Raised when a client's request arrives, with the sending client id.</summary>
        Action<int, ICommandRequest> OnRequestReceived { get; set; }

        /// <summary>Raised when a validated request starts being built.</summary>
        Action<ICommandRequest> OnRequestProcessedStarted { get; set; }

        /// <summary>Raised when a request fails validation and is dropped.</summary>
        Action<ICommandRequest> OnRequestProcessFailedValidation { get; set; }

        /// <summary>
        /// Validates as the server for the given client; -1 means a server-created request.
        /// </summary>
        ValidationResult ValidateRequest(ICommandRequest request, int clientId);

        /// <summary>
        /// Validates the request as a server-created one and, if it passes, builds and executes
        /// its responses right away.
        /// </summary>
        void ProcessServerRequest(ICommandRequest request);

        /// <summary>
        /// Executes a response built outside any request on the server and every client.
        /// </summary>
        void ProcessServerResponse(ICommandResponse response);

        void ProcessServerResponse(ICommandResponse response, ResponseProcessType processType);

        /// <param name="clients">Addressed clients (excluded ones for FOR_OTHERS_ONLY); null, or a list holding -1, means all.</param>
        void ProcessServerResponse(ICommandResponse response, ResponseProcessType processType, int[] clients);

        /// <summary>
        /// Entry point for requests coming from a client. Requests that arrive while another
        /// client request is being processed wait for it to finish.
        /// </summary>
        void ReceiveRequest(int clientId, ICommandRequest request);
    }
}
