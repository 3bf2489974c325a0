/*
 * Validates command requests and turns each valid one into responses and follow-up requests, which
 * it sends to clients over a local channel and executes on the server. Client requests arrive
 * through ReceiveRequest and go into a queue drained by a single loop, so a request that arrives
 * during processing waits until the current one, with all its nested work, has finished. Requests
 * made by the server, and the follow-up requests that builders return, are processed at once and
 * recursively under the server id -1. Validators, builders and executors are looked up by the type
 * of the request or response in a cache built over the DI container. The processor registers with
 * the channel when constructed, and Dispose unregisters it.
 */
using System;
using System.Collections.Generic;
using Zenject;

namespace Fennelia.Networking.Commands
{
    /// <summary>
    /// The server's processor: a request is validated and built into responses and follow-up
    /// requests, handled in the order they were added.
    /// </summary>
    public class ServerCommandProcessor : IServerCommandProcessor, IDisposable
    {
        /// <summary>
        /// Client id for requests the server makes itself; Process treats a request as
        /// server-created only when it carries this id.
        /// </summary>
        public const int ServerClientId = -1;

        private readonly LocalCommandChannel _channel;
        private readonly CommandHandlerCache _handlers;
        /// <summary>
        /// Client requests waiting to be processed, each paired with the sending client's id, in
        /// arrival order.
        /// </summary>
        private readonly Queue<KeyValuePair<int, ICommandRequest>> _clientRequests = new Queue<KeyValuePair<int, ICommandRequest>>();
        /// <summary>
        /// Set while ReceiveRequest drains the queue, so a request that arrives from inside
        /// processing is only queued instead of being processed inside the current one.
        /// </summary>
        private bool _isProcessingClientRequests;

        public Action<ICommandResponse> OnResponseExecutionStarted { get; set; }
        public Action<ICommandResponse> OnResponseExecuted { get; set; }
        public Action<int, ICommandRequest> OnRequestReceived { get; set; }
        public Action<ICommandRequest> OnRequestProcessedStarted { get; set; }
        public Action<ICommandRequest> OnRequestProcessFailedValidation { get; set; }

        public ServerCommandProcessor(DiContainer container, [InjectOptional] LocalCommandChannel channel)
        {
            // Without an injected channel the shared LocalCommandChannel.Default is used.
            _channel = channel ?? LocalCommandChannel.Default;
            _handlers = new CommandHandlerCache(container, "Server");
            // This registration lasts until Dispose unregisters it.
            _channel.RegisterServer(this);
        }

        public void Dispose()
        {
            _channel.UnregisterServer(this);
        }

        public ValidationResult ValidateRequest(ICommandRequest request)
        {
            return Validate(request, ServerClientId, new ValidationInfo(true, true));
        }

        public ValidationResult ValidateRequest(ICommandRequest request, int clientId)
        {
            // Only a request from ServerClientId counts as server-created; the second flag is
            // passed as true in every call in this class.
            return Validate(request, clientId, new ValidationInfo(clientId == ServerClientId, true));
        }

        public void SendRequest(ICommandRequest request)
        {
            // On the server, sending a request means processing it at once as a server-created
            // request.
            ProcessServerRequest(request);
        }

        public void ProcessServerRequest(ICommandRequest request)
        {
            Process(request, ServerClientId);
        }

        public void ProcessServerResponse(ICommandResponse response)
        {
            // Null clients with FOR_ALL addresses every client.
            Dispatch(response, ResponseProcessType.FOR_ALL, null);
        }

        public void ProcessServerResponse(ICommandResponse response, ResponseProcessType processType)
        {
            Dispatch(response, processType, null);
        }

        public void ProcessServerResponse(ICommandResponse response, ResponseProcessType processType, int[] clients)
        {
            Dispatch(response, processType, clients);
        }

        public void ReceiveRequest(int clientId, ICommandRequest request)
        {
            if (request == null)
            {
                return;
            }

            // The request is queued even while a drain is running; that running loop picks it up.
            _clientRequests.Enqueue(new KeyValuePair<int, ICommandRequest>(clientId, request));

            if (_isProcessingClientRequests)
            {
                return;
            }

            _isProcessingClientRequests = true;
            try
            {
                // Count is read again on each pass, so requests queued by handlers during Process
                // are also handled before this call returns.
                while (_clientRequests.Count > 0)
                {
                    KeyValuePair<int, ICommandRequest> next = _clientRequests.Dequeue();
                    OnRequestReceived?.Invoke(next.Key, next.Value);
                    Process(next.Value, next.Key);
                }
            }
            finally
            {
                // Resetting the flag in finally means that if a handler throws, the next
                // ReceiveRequest starts a new drain, and requests left in the queue are processed
                // then.
                _isProcessingClientRequests = false;
            }
        }

        private ValidationResult Validate(ICommandRequest request, int clientId, ValidationInfo info)
        {
            if (request == null)
            {
                return new ValidationResult(false);
            }

            // A null validator combined with isUnavailable means one exists but could not be
            // obtained; a null validator without it means the type has none.
            ICommandRequestValidator validator = _handlers.GetValidator(request.GetType(), out bool isUnavailable);

            if (validator != null)
            {
                return validator.Validate(request, clientId, info);
            }

            // A validator the server cannot create refuses everything; a request without any
            // validator is only trusted when the server made it.
            return new ValidationResult(!isUnavailable && info.isServerCreatedRequest);
        }

        private void Process(ICommandRequest request, int clientId)
        {
            if (request == null)
            {
                return;
            }

            // For example, clientId 3 gives isServerCreated false, so a type without a validator
            // fails; clientId -1 gives true, so it passes.
            bool isServerCreated = clientId == ServerClientId;
            ValidationResult validation = Validate(request, clientId, new ValidationInfo(isServerCreated, true));

            if (!validation.success)
            {
                // A rejected request only raises this event; no builder runs and nothing is sent.
                OnRequestProcessFailedValidation?.Invoke(request);
                return;
            }

            OnRequestProcessedStarted?.Invoke(request);

            ICommandResponseBuilder builder = _handlers.GetBuilder(request.GetType());
            // A request type without a builder does nothing beyond raising
            // OnRequestProcessedStarted.
            if (builder == null)
            {
                return;
            }

            List<CommandEntry> entries = builder.BuildResponses(request, clientId);

            // Entries run in the order the builder added them. A request entry is fully processed,
            // with its own follow-ups and dispatches, before the next entry, so a follow-up added
            // between two responses runs after the first is dispatched and before the second.
            foreach (CommandEntry entry in entries)
            {
                if (entry.IsRequest)
                {
                    // Follow-ups are validated again, this time as server-created requests.
                    Process(entry.Request, ServerClientId);
                }
                else
                {
                    Dispatch(entry.Response, entry.ProcessType, entry.Clients);
                }
            }
        }

        private void Dispatch(ICommandResponse response, ResponseProcessType processType, int[] clients)
        {
            if (response == null)
            {
                return;
            }

            // Sent before the server executes it, so what its execution sets off reaches the
            // clients after it, in the order the server made them.
            if ((processType & ResponseProcessType.SendToClients) != 0)
            {
                // The channel turns the process type and the client list into the actual recipient
                // ids.
                _channel.SendToClients(response, _channel.ResolveRecipients(processType, clients));
            }

            // The two flags are tested separately: a type with both flags is sent and then
            // executed, and a type with neither is dropped.
            if ((processType & ResponseProcessType.ExecuteOnServer) != 0)
            {
                Execute(response);
            }
        }

        private void Execute(ICommandResponse response)
        {
            OnResponseExecutionStarted?.Invoke(response);

            ICommandResponseExecutor executor = _handlers.GetExecutor(response.GetType());
            // A response type without an executor still raises both events. ExecutorInfo marks
            // this as the server and not the master client.
            executor?.Execute(response, new ExecutorInfo(true, false));

            OnResponseExecuted?.Invoke(response);
        }
    }
}
