/*
 * Collects the commands a server-side build emits for one request. BuildResponses checks the
 * request type, installs a fresh entry list, runs Build, and returns whatever the Add overloads
 * appended to that list while Build was running. Add throws outside that window because no list is
 * installed, so builders must call it from within Build, directly or through code it calls
 * synchronously.
 */
using System;
using System.Collections.Generic;
using Fennelia.Networking.Commands;
using Fennelia.Utilities;

namespace Fennelia.Networking
{
    /// <summary>
    /// Base of every command's ResponseBuilder; it runs on the server only, after validation.
    /// </summary>
    public abstract class AbstractCommandResponseBuilder<T> : ICommandResponseBuilder where T : ICommandRequest
    {
        /// <summary>
        /// The list Add writes into; it is null whenever no build is in progress on this instance.
        /// </summary>
        private List<CommandEntry> _entries;

        public List<CommandEntry> BuildResponses(ICommandRequest request, int clientID)
        {
            if (!(request is T typedRequest))
            {
                throw new ArgumentException($"{GetType().FullName} builds {typeof(T).FullName}, not {request?.GetType().FullName ?? "null"}.");
            }

            // Saving the current list lets a build that calls BuildResponses again on the same
            // instance get its own list, then keep adding to the outer one once the inner call
            // returns.
            List<CommandEntry> previousEntries = _entries;
            List<CommandEntry> entries = new List<CommandEntry>();
            _entries = entries;

            try
            {
                Build(typedRequest, clientID);
            }
            finally
            {
                // The previous list is restored even if Build throws, so a failed build leaves no
                // list behind for a later stray Add.
                _entries = previousEntries;
            }

            return entries;
        }

        /// <param name="clientID">The sending client, or -1 when the server created the request.</param>
        protected virtual void Build(T request, int clientID) => BuildAsync(request, clientID);

        /// <summary>
        /// A build that may wait: only what it adds before Build returns is sent.
        /// </summary>
        protected virtual Async BuildAsync(T request, int clientID) => Async.MakePrecompleted();

        public void Add(ICommandRequest request)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            GetEntries().Add(CommandEntry.ForRequest(request));
        }

        public void Add(ICommandResponse response)
        {
            Add(response, ResponseProcessType.FOR_ALL, null);
        }

        public void Add(ICommandResponse response, ResponseProcessType processType)
        {
            Add(response, processType, null);
        }

        /// <param name="clientId">The addressed client (the left-out one for FOR_OTHERS_ONLY); -1 means every client.</param>
        public void Add(ICommandResponse response, ResponseProcessType processType = ResponseProcessType.FOR_ALL, int clientId = -1)
        {
            // A single client id, including -1, is sent as a one-element array, so the entry
            // always carries a client list here.
            Add(response, processType, new[] { clientId });
        }

        public void Add(ICommandResponse response, int[] response_process_to)
        {
            Add(response, ResponseProcessType.PerClient, response_process_to);
        }

        public void Add(ICommandResponse response, ResponseProcessType processType, int[] clients)
        {
            if (response == null)
            {
                throw new ArgumentNullException(nameof(response));
            }

            // Entries keep the order of the Add calls.
            GetEntries().Add(CommandEntry.ForResponse(response, processType, clients));
        }

        private List<CommandEntry> GetEntries()
        {
            if (_entries == null)
            {
                throw new InvalidOperationException($"{GetType().FullName}: responses can only be added while a request is being built.");
            }

            return _entries;
        }
    }
}
