/*
 * Runs the client side of a local command channel. Requests are validated against handlers
 * resolved from the container and sent to the server through the channel. Responses the channel
 * delivers are queued and executed on each Tick, or at once in Immediate mode. The client id is
 * reserved from the channel at construction, and the processor stays registered until Dispose.
 * Sending also keeps running totals of bytes and per-send timings, which feed the round-trip and
 * kilobyte properties.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Zenject;

namespace Fennelia.Networking.Commands
{
    /// <summary>
    /// A client's processor: requests go to the server; responses wait in a queue for the next tick.
    /// </summary>
    public class ClientCommandProcessor : IClientCommandProcessor, ITickable, IDisposable
    {
        private readonly LocalCommandChannel _channel;
        private readonly CommandHandlerCache _handlers;
        private readonly Queue<ICommandResponse> _responses = new Queue<ICommandResponse>();
        private readonly int _clientId;
        private readonly IResponseExecutionGate _gate;
        /// <summary>
        /// Queued is the starting mode: responses wait for Tick and must pass the execution gate
        /// first.
        /// </summary>
        private CommandProcessingMode _mode = CommandProcessingMode.Queued;
        private bool _isExecuting;

        private long _sentBytes;
        private long _roundTripTotalMs;
        private int _roundTripCount;
        private int _roundTripMax;
        private int _roundTripMin;

        public Action<ICommandResponse> OnResponseExecutionStarted { get; set; }
        public Action<ICommandResponse> OnResponseExecuted { get; set; }
        public Action<ICommandRequest> OnRequestSent { get; set; }

        public int ClientID => _clientId;

        public bool IsMasterClient => _channel.MasterClientId == _clientId;

        /// <summary>
        /// This is an integer average; with no sends recorded, all three timings report 0.
        /// </summary>
        public int AverageRoundTripTime => _roundTripCount == 0 ? 0 : (int) (_roundTripTotalMs / _roundTripCount);
        public int MaximumRoundTripTime => _roundTripMax;
        public int MinimumRoundTripTime => _roundTripMin;
        /// <summary>
        /// Whole kilobytes rounded down, so 2047 sent bytes report 1.
        /// </summary>
        public int TotalSentKiloBytes => (int) (_sentBytes / 1024);

        public ClientCommandProcessor(DiContainer container, [InjectOptional] LocalCommandChannel channel,
            [InjectOptional] IResponseExecutionGate gate)
        {
            // Processors built without an injected channel all share LocalCommandChannel.Default.
            _channel = channel ?? LocalCommandChannel.Default;
            _gate = gate;
            _handlers = new CommandHandlerCache(container, "Client");
            // The id is reserved before registering, so it is already set when the channel
            // receives this processor.
            _clientId = _channel.ReserveClientId();
            _channel.RegisterClient(this);
        }

        public void Dispose()
        {
            _channel.UnregisterClient(this);
        }

        public ValidationResult ValidateRequest(ICommandRequest request)
        {
            return Validate(request, _clientId, new ValidationInfo(false, false));
        }

        public ValidationResult ValidateRequestAsServer(ICommandRequest request)
        {
            return Validate(request, ServerCommandProcessor.ServerClientId, new ValidationInfo(true, true));
        }

        public void SendRequest(ICommandRequest request)
        {
            if (request == null)
            {
                return;
            }

            OnRequestSent?.Invoke(request);

            Stopwatch stopwatch = Stopwatch.StartNew();
            // The stopwatch times only this synchronous send, so the recorded round trip is how
            // long SendToServer took to return.
            int byteCount = _channel.SendToServer(_clientId, request);
            stopwatch.Stop();

            // A negative count leaves both the byte total and the timing statistics untouched,
            // although OnRequestSent has already fired.
            if (byteCount < 0)
            {
                return;
            }

            _sentBytes += byteCount;
            RecordRoundTrip((int) stopwatch.ElapsedMilliseconds);
        }

        public void SetProcessingMode(CommandProcessingMode mode)
        {
            _mode = mode;

            // Switching to Immediate drains whatever is waiting without consulting the gate, since
            // the gate only applies in Queued mode.
            if (_mode == CommandProcessingMode.Immediate)
            {
                ProcessQueuedResponses();
            }
        }

        public void ReceiveResponse(ICommandResponse response)
        {
            if (response == null)
            {
                return;
            }

            _responses.Enqueue(response);

            if (_mode == CommandProcessingMode.Immediate)
            {
                ProcessQueuedResponses();
            }
        }

        public void Tick()
        {
            ProcessQueuedResponses();
        }

        public void ProcessQueuedResponses()
        {
            // A response executed here may lead to more responses; they join the queue and run
            // in order after the current one instead of inside it.
            if (_isExecuting)
            {
                return;
            }

            _isExecuting = true;
            try
            {
                while (_responses.Count > 0)
                {
                    // A refused response stays at the head and blocks everything behind it, which
                    // keeps the order; the next Tick retries it.
                    if (_mode == CommandProcessingMode.Queued && _gate != null && !_gate.CanExecute(_responses.Peek()))
                    {
                        break;
                    }

                    Execute(_responses.Dequeue());
                }
            }
            finally
            {
                _isExecuting = false;
            }
        }

        private void Execute(ICommandResponse response)
        {
            OnResponseExecutionStarted?.Invoke(response);

            ICommandResponseExecutor executor = _handlers.GetExecutor(response.GetType());
            // A response type with no executor is skipped, but both events still fire around it.
            executor?.Execute(response, new ExecutorInfo(false, IsMasterClient));

            OnResponseExecuted?.Invoke(response);
        }

        private ValidationResult Validate(ICommandRequest request, int clientId, ValidationInfo info)
        {
            if (request == null)
            {
                return new ValidationResult(false);
            }

            ICommandRequestValidator validator = _handlers.GetValidator(request.GetType(), out bool isUnavailable);
            // A validator that exists but cannot be built refuses the request, whereas a type with
            // no validator at all is accepted below.
            if (isUnavailable)
            {
                UnityEngine.Debug.LogError($"[Commands/Client] The validator of {request.GetType().FullName} cannot be created; the request is refused.");
                return new ValidationResult(false);
            }

            return validator == null ? new ValidationResult(true) : validator.Validate(request, clientId, info);
        }

        private void RecordRoundTrip(int milliseconds)
        {
            _roundTripTotalMs += milliseconds;
            // The first sample sets both bounds. For example, sends of 5 ms then 3 ms give a total
            // of 8, a count of 2, an average of 4, a minimum of 3 and a maximum of 5.
            _roundTripMax = _roundTripCount == 0 ? milliseconds : Math.Max(_roundTripMax, milliseconds);
            _roundTripMin = _roundTripCount == 0 ? milliseconds : Math.Min(_roundTripMin, milliseconds);
            _roundTripCount++;
        }
    }
}
