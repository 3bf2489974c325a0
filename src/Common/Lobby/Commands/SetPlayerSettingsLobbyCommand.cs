/*
 * Lets a human team replace its player settings in the lobby. The validator requires a ready
 * handshake and a lobby that is not loading. On the client, the local player must not be ready.
 * The team must be human and not ready, and the sender must own it unless the request was created
 * by the server. The builder echoes the request into one response, and the executor replaces the
 * team's PlayerSettings.
 */
using Fennelia.Networking;
using SongsOfConquest.Common.Ai;
using Zenject;

namespace SongsOfConquest.Common.Lobby.Commands
{
    public class SetPlayerSettingsLobbyCommand : ICommandContainer
    {
        public class Request : ICommandRequest
        {
            public int TeamId;
            public LobbyPlayerSettings PlayerSettings;

            public Request(int teamId, LobbyPlayerSettings playerSettings)
            {
                TeamId = teamId;
                PlayerSettings = playerSettings;
            }
        }

        public class RequestValidator : AbstractCommandRequestValidator<Request>
        {
            [Inject] private ICommonLobbyFacade _facade;

            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
            {
                if (_facade.HandshakeState != LobbyHandshakeState.Ready)
                {
                    return Fail();
                }
                
                if (_facade.StateType == LobbyStateType.Loading)
                {
                    return Fail();
                }

                // Applies only to client-side validation; the server skips it.
                if (!info.isValidatingOnServer && _facade.LocalIsReady)
                {
                    return Fail();
                }

                var teamLobbyState = _facade.GetTeamState(request.TeamId);
                // AI teams fall through to the else branch and always fail, so even the host
                // cannot set player settings for an AI team.
                if (teamLobbyState.AiMode == AiMode.Off)
                {
                    if (teamLobbyState.IsReadyToStart)
                    {
                        return Fail();
                    }

                    // Server-created requests bypass the ownership check, so the server may change
                    // any human team that is not ready; this is the only failure here with a
                    // specific code, NotYourTeam.
                    if (!info.isServerCreatedRequest && _facade.GetClientForTeam(request.TeamId) != clientID)
                    {
                        return Fail(ValidationResult.Code.NotYourTeam);
                    }
                }
                else
                {
                    return Fail();
                }

                return Succeed();
            }
        }

        public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
        {
            protected override void Build(Request request, int clientID)
            {
                Add(new Response(request.TeamId, request.PlayerSettings));
            }
        }

        public class Response : ICommandResponse
        {
            public int TeamId;
            public LobbyPlayerSettings PlayerSettings;

            public Response(int teamId, LobbyPlayerSettings playerSettings)
            {
                TeamId = teamId;
                PlayerSettings = playerSettings;
            }
        }

        public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
        {
            [Inject] private ICommonLobbyFacade _facade;

            protected override void Execute(Response response, ExecutorInfo info)
            {
                // Replaces the settings reference on the team state rather than copying individual
                // fields.
                _facade.GetTeamState(response.TeamId).PlayerSettings = response.PlayerSettings;
            }
        }
    }
}
