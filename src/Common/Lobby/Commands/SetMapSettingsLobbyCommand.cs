/*
 * Replaces the lobby's map settings as a whole. The validator only allows this when the handshake
 * is ready, the lobby is not loading and the local side is hosting. The builder forwards the
 * settings unchanged in a single response, and the executor assigns them to the shared lobby
 * facade. Any growth rate that a map change wrote into the settings is overwritten by the incoming
 * object.
 */
using Fennelia.Networking;
using SongsOfConquest.Common.Map;
using Zenject;

namespace SongsOfConquest.Common.Lobby.Commands
{
    public class SetMapSettingsLobbyCommand : ICommandContainer
    {
        public class Request : ICommandRequest
        {
            public MapSettings NewSettings;
        }

        public class RequestValidator : AbstractCommandRequestValidator<Request>
        {
            [Inject] private ICommonLobbyFacade _lobbyFacade;
            
            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
            {
                if (_lobbyFacade.HandshakeState != LobbyHandshakeState.Ready)
                {
                    return Fail();
                }
                if (_lobbyFacade.StateType == LobbyStateType.Loading)
                {
                    return Fail();
                }
                
                
                // Only the hosting side passes, so a client cannot push settings even when the
                // handshake is ready.
                if (!_lobbyFacade.IsHosting) {
                    return Fail();
                }
                return Succeed();
            }
        }

        public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
        {
            protected override void Build(Request request, int clientID)
            {
                Add(new Response()
                {
                    NewSettings = request.NewSettings,
                });
            }
        }

        public class Response : ICommandResponse
        {
            public MapSettings NewSettings;
        }

        public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
        {
            [Inject]
            private ICommonLobbyFacade _lobbyFacade;
            
            protected override void Execute(Response response, ExecutorInfo info)
            {
                // Replaces the whole settings object rather than merging individual fields.
                _lobbyFacade.MapSettings = response.NewSettings;
            }
        }
    }
}
