/*
 * Server battle command facade. The common base facade decides when a request is validated and
 * when it is processed, and this class sends both steps to the server command processor.
 */
using System;
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Battle.Facade;
using SongsOfConquest.Common.Map;

namespace SongsOfConquest.Server.Battle.Facade
{
    public class ServerBattleCommandsFacade : CommonBattleCommandsFacade
    {
        private IServerCommandProcessor _commandProcessor;

        /// <summary>
        /// The base constructor receives the processor before this null check runs.
        /// </summary>
        public ServerBattleCommandsFacade(IBattleState battleState, IServerCommandProcessor commandProcessor, IObjectSerializer objectSerializer) : base(battleState, objectSerializer, commandProcessor)
        {
            if(commandProcessor == null)
                throw new ArgumentNullException(nameof(commandProcessor));
            this._commandProcessor = commandProcessor;
        }
        
        protected override bool ValidateRequest(ICommandRequest request)
        {
            // Passes -1 as the second argument and keeps only the success flag of the validation
            // result.
            return _commandProcessor.ValidateRequest(request, -1).success;
        }

        protected override void ProcessRequest(ICommandRequest request)
        {
            _commandProcessor.ProcessServerRequest(request);
        }
    }
}
