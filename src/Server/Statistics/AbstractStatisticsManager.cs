/*
 * Serves as the base for statistics managers. It subscribes to the command processor's
 * response-executed event in Initialize and unsubscribes in Dispose, so Initialize must run before
 * any responses are seen. Each executed response goes first to the subclass hook and then to the
 * current Statistics object, if there is one.
 */
using System;
using Zenject;
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using UnityEngine;

namespace SongsOfConquest.Server.Statistics
{
    /// <summary>
    /// Base class for the statistics managers that's querying packets
    /// </summary>
    public abstract class AbstractStatisticsManager : IInitializable, IDisposable
    {
        /// <summary>
        /// May be null; responses are then passed only to the hook.
        /// </summary>
        protected abstract IStatistic Statistics { get; }

        private IServerCommandProcessor _commandProcessor;

        [Inject]
        public AbstractStatisticsManager(IServerCommandProcessor commandProcessor)
        {
            _commandProcessor = commandProcessor;
        }

        protected virtual void HandleResponseExecuted(ICommandResponse response)
        {

        }

        public void Initialize()
        {
            _commandProcessor.OnResponseExecuted += HandleResponseExecutedCallback;
        }

        public void Dispose()
        {
            _commandProcessor.OnResponseExecuted -= HandleResponseExecutedCallback;
        }

        /// <summary>
        /// The hook runs first, so a subclass that replaces Statistics inside it also has the new
        /// collector receive that same response.
        /// </summary>
        private void HandleResponseExecutedCallback(ICommandResponse response)
        {
            HandleResponseExecuted(response);
            Statistics?.HandleResponseExecuted(response);
        }
    }
}
