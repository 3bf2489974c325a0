/*
 * Writes one log line for each command event raised by the server and client command processors,
 * so the command traffic of a session can be followed in the log. Both processors are optionally
 * injected, and only the ones present get subscribed. Initialize adds the handlers and Dispose
 * removes the same set, so the two lists must be changed together whenever an event is added or
 * removed. Each line names the command by the type that encloses its request or response class,
 * followed by any extra text the command supplies.
 */
using System;
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using Zenject;

namespace SongsOfConquest.Common.Commands
{
    public class CommandLogger : IInitializable, IDisposable
    {
        /// <summary>
        /// Either processor field may be null when nothing is bound for it; Initialize and Dispose,
        /// the only places that touch them, both check for null first.
        /// </summary>
        private readonly IServerCommandProcessor _serverCommandProcessor;
        private readonly IClientCommandProcessor _clientCommandProcessor;
        private readonly ILog _log;


        public CommandLogger(
            [InjectOptional] IServerCommandProcessor serverCommandProcessor,
            [InjectOptional] IClientCommandProcessor clientCommandProcessor,
            ILog log)
        {
            _serverCommandProcessor = serverCommandProcessor;
            _clientCommandProcessor = clientCommandProcessor;
            _log = log;
        }

        public void Initialize()
        {
            if (_serverCommandProcessor != null)
            {
                _serverCommandProcessor.OnRequestReceived += HandleServerRequestReceived;
                _serverCommandProcessor.OnRequestProcessedStarted += HandleServerRequestProcessStarted;
                _serverCommandProcessor.OnResponseExecutionStarted += HandleServerResponseAboutToBeExecuted;
                _serverCommandProcessor.OnRequestProcessFailedValidation += HandleServerRequestFailedValidation;
            }
            
            if (_clientCommandProcessor != null)
            {
                _clientCommandProcessor.OnRequestSent += HandleClientRequestSent;
                _clientCommandProcessor.OnResponseExecutionStarted += HandleClientResponseAboutToBeExecuted;
            }
        }

        /// <summary>
        /// Removes exactly the handlers added in Initialize. While a handler stays subscribed, the
        /// processor's event holds a reference to this logger, so logging would continue after
        /// disposal.
        /// </summary>
        public void Dispose()
        {
            if (_serverCommandProcessor != null)
            {
                _serverCommandProcessor.OnRequestReceived -= HandleServerRequestReceived;
                _serverCommandProcessor.OnRequestProcessedStarted -= HandleServerRequestProcessStarted;
                _serverCommandProcessor.OnResponseExecutionStarted -= HandleServerResponseAboutToBeExecuted;
                _serverCommandProcessor.OnRequestProcessFailedValidation -= HandleServerRequestFailedValidation;
            }
            
            if (_clientCommandProcessor != null)
            {
                _clientCommandProcessor.OnRequestSent -= HandleClientRequestSent;
                _clientCommandProcessor.OnResponseExecutionStarted -= HandleClientResponseAboutToBeExecuted;
            }
        }

        private void HandleServerRequestReceived(int clientId, ICommandRequest request)
        {
            _log.Info($"Server received from client {clientId} {GetDebugInformationFromRequest(request)}");
        }
        
        private void HandleServerRequestFailedValidation(ICommandRequest request)
        {
            // Unlike the other handlers, this one logs at warning level and uses only the
            // enclosing type name, without the request's debug text.
            string debugInfo = request.GetType().DeclaringType?.Name ?? "";
            _log.Warning($"Server FAILED validation {debugInfo}");
        }

        private void HandleServerRequestProcessStarted(ICommandRequest request)
        {
            _log.Info($"Server building {GetDebugInformationFromRequest(request)}");
        }
        
        private void HandleServerResponseAboutToBeExecuted(ICommandResponse response)
        {
            _log.Info($"Server executing {GetDebugInformationFromResponse(response)}");
        }

        private void HandleClientRequestSent(ICommandRequest request)
        {
            _log.Info($"Client sent {GetDebugInformationFromRequest(request)}");
        }
        
        private void HandleClientResponseAboutToBeExecuted(ICommandResponse response)
        {
            _log.Info($"Client executing {GetDebugInformationFromResponse(response)}");
        }

        /// <summary>
        /// Uses the declaring type because commands are nested classes:
        /// ServerReadyForSyncCommand.Response yields "ServerReadyForSyncCommand", and a type that
        /// is not nested yields an empty name. A response implementing IDebuggableCommandResponse
        /// gets its text appended as " - (text)".
        /// </summary>
        private string GetDebugInformationFromResponse(ICommandResponse response)
        {
            var debugInfo = response.GetType().DeclaringType?.Name ?? "";
            if (response is IDebuggableCommandResponse debuggable)
            {
                debugInfo += " - (" + debuggable.GetDebugInfo() + ")";
            }
            return debugInfo;
        }

        /// <summary>
        /// Uses the same scheme as GetDebugInformationFromResponse, for requests that implement
        /// IDebuggableCommandRequest.
        /// </summary>
        private string GetDebugInformationFromRequest(ICommandRequest request)
        {
            var debugInfo = request.GetType().DeclaringType?.Name ?? "";
            if (request is IDebuggableCommandRequest debuggable)
            {
                debugInfo += " - (" + debuggable.GetDebugInfo() + ")";
            }

            return debugInfo;
        }
    }
}
