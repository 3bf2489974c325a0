/*
 * Records the lobby's handshake state and the client currently handshaking. A request that repeats
 * the current state is rejected. Otherwise the builder emits a response carrying both values, and
 * when the new state is None it also queues an AutoJoinTeams request. The executor writes both
 * values onto the facade. Request and response format the same debug text.
 */
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using Zenject;

namespace SongsOfConquest.Common.Lobby.Commands
{
    public class SetHandshakeStateLobbyCommand : ICommandContainer
    {
        public class Request : IDebuggableCommandRequest
        {
            public LobbyHandshakeState               HandshakeState;
            public int                               HandshakingClient;
            public Request(LobbyHandshakeState handshakeState, int handshakingClient)
            {
                HandshakeState = handshakeState;
                HandshakingClient = handshakingClient;
            }

            public string GetDebugInfo()
            {
                return $"State:{HandshakeState}. Client: {HandshakingClient}";
            }
        }
        

        public class RequestValidator : AbstractCommandRequestValidator<Request>
        {
            [Inject] private ICommonLobbyFacade _facade;

            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
            {
                
                
                // Only the state is compared, so a request with the same state but a different
                // client also fails; the handshaking client cannot change on its own.
                if (request.HandshakeState == _facade.HandshakeState)
                {
                     return Fail();
                }
                
                return Succeed();
            }
            
        }
        
        
        public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
        {
            [Inject] private ICommonLobbyFacade _facade;
            
            protected override void Build(Request request, int clientID)
            {
                Add(new Response(request.HandshakeState, request.HandshakingClient));

                // This repeats the validator's condition against the facade. A move to None is
                // followed by an AutoJoinTeams request after the handshake response.
                if (request.HandshakeState != _facade.HandshakeState)
                {
                    if (request.HandshakeState == LobbyHandshakeState.None)
                    {
                        Add(new AutoJoinTeamsLobbyCommand.Request());
                    }
                }
            }
        }
        
        
        public class Response : IDebuggableCommandResponse
        {
            public LobbyHandshakeState                    HandshakeState;
            public int                    HandshakingClient;
            public Response(LobbyHandshakeState handshakeState, int handshakingClient)
            {
                HandshakeState = handshakeState;
                HandshakingClient = handshakingClient;
            }
            
            public string GetDebugInfo()
            {
                return $"State:{HandshakeState}. Client: {HandshakingClient}";
            }
        }


        public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
        {
            [Inject] private ICommonLobbyFacade _facade;

            protected override void Execute(Response response, ExecutorInfo info)
            {
                // Both fields are overwritten together, so a None state still carries whatever
                // client id the request supplied.
                _facade.HandshakeState    = response.HandshakeState;
                _facade.HandshakingClient = response.HandshakingClient;
            }
        }
    }
}
