/*
 * Server-side lobby command facade that passes lobby requests straight to the server command
 * processor, both for validation (with -1 as the second argument to ValidateRequest) and for
 * processing as server requests. Initialize hooks the base class's HandleResponseDelegate to
 * OnResponseExecuted and Dispose unhooks it, but this class's OnResponseExecuted override does
 * nothing with the responses it receives.
 */
using JetBrains.Annotations;
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using Fennelia.Networking.Photon;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Lobby;
using Zenject;

namespace SongsOfConquest.Server.Lobby
{
    public class ServerCommandsLobbyFacade : CommonCommandsLobbyFacade, IServerCommandsLobbyFacade
    {
        private readonly IServerCommandProcessor _commandProcessor;

        [Inject]
        protected ServerCommandsLobbyFacade(IServerCommandProcessor commandProcessor, ILocalUser localUser) : base(localUser)
        {
            _commandProcessor = commandProcessor;
        }
        
        public void Initialize()
        {
            _commandProcessor.OnResponseExecuted += HandleResponseDelegate;
        }

        public void Dispose()
        {
            _commandProcessor.OnResponseExecuted -= HandleResponseDelegate;
        }

        protected override void OnResponseExecuted(ICommandResponse r)
        {
        }

        protected override ValidationResult ValidateRequest(ICommandRequest request)
        {
            return _commandProcessor.ValidateRequest(request, -1);
        }

        protected override void ProcessRequest(ICommandRequest request)
        {
            _commandProcessor.ProcessServerRequest(request);
        }
    }
}
