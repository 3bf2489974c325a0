/*
 * Gives the server its command facade, sending every request straight to the server command
 * processor. Initialize subscribes the shared response handler to the processor's
 * OnResponseExecuted event, and Dispose removes it, so the two calls are made as a pair. Responses
 * are ignored on the server side, and StartGame and ForceEndTurn build specific requests and
 * process them immediately.
 */
using System.Linq;
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Common.Map;
using Zenject;

namespace SongsOfConquest.Server.Gamestate.Facade
{
    public class ServerCommandsFacade : CommonCommandsFacade, IServerCommandsFacade, IInitializable
    {
        private IServerCommandProcessor _commandProcessor;

        public ServerCommandsFacade(IServerCommandProcessor commandProcessor, IObjectSerializer objectSerializer, IAdventureState state)
            : base(objectSerializer, state)
        {
            _commandProcessor = commandProcessor;
        }

        public void Initialize()
        {
            // HandleResponseDelegate comes from the base class. Without this subscription no
            // executed responses reach the facade.
            _commandProcessor.OnResponseExecuted += HandleResponseDelegate;
        }

        public void Dispose()
        {
            _commandProcessor.OnResponseExecuted -= HandleResponseDelegate;
        }

        /// <summary>
        /// Overridden as a no-op, so executed responses trigger no extra handling on the server.
        /// </summary>
        protected override void OnResponseExecuted(ICommandResponse r)
        {
            return;
        }

        public void StartGame()
        {
            ProcessRequest(new StartGameCommand.Request());
        }

        public void ForceEndTurn(int[] teamIDs)
        {
            // One mapping is built per team id, each marking that team as ready. An empty array
            // yields a request with no mappings.
            var conquestMessage = new UpdateRoundDataCommand.Request(teamIDs.Select(id =>  new UpdateRoundDataMapping { TeamId = id, RoundDataAction = UpdateRoundDataAction.SetTeamAsReady}).ToArray(), true);

            ProcessRequest(conquestMessage);
        }

        protected override ValidationResult ValidateRequest(ICommandRequest request)
        {
            return _commandProcessor.ValidateRequest(request);
        }

        /// <summary>
        /// Requests go to ProcessServerRequest directly. Validation is a separate path through
        /// ValidateRequest.
        /// </summary>
        protected override void ProcessRequest(ICommandRequest request)
        {
            _commandProcessor.ProcessServerRequest(request);
        }
    }
}
