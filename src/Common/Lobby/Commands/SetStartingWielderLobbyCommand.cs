/*
 * Chooses a starting commander for a team whose map setting leaves the choice open. The validator
 * fails while the lobby is loading. It also fails on a client whose local player is ready, and for
 * any map setting other than Random. Human teams are then checked for readiness and ownership,
 * while AI teams require the host. Most failures carry a specific result code. The builder echoes
 * the request, and the executor stores the reference as the team's StartingCommander.
 */
using Fennelia.Networking;
using SongsOfConquest.Common.Ai;
using static SongsOfConquest.Common.Map.MapFormat;
using SongsOfConquest.Common.Map;
using Zenject;

namespace SongsOfConquest.Common.Lobby.Commands
{
    public class SetStartingWielderLobbyCommand : ICommandContainer
    {
        public class Request : ICommandRequest
        {
            public int TeamId;
            public CommanderReference Reference;

            public Request(int teamId, CommanderReference reference)
            {
                TeamId = teamId;
                Reference = reference;
            }
        }

        public class RequestValidator : AbstractCommandRequestValidator<Request>
        {
            
            [Inject] private ICommonLobbyFacade _facade;

            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
            {
                if (_facade.StateType == LobbyStateType.Loading)
                {
                    return Fail();
                }
                // Fetched before the ready check but used only after the map-setting check.
                var teamLobbyState = _facade.GetTeamState(request.TeamId);

                if (!info.isValidatingOnServer && _facade.LocalIsReady)
                {
                    return Fail(ValidationResult.Code.AlreadyReady);
                }

                var startingWielderSetting = _facade.CurrentMap.GetStartingWielder(request.TeamId);

                // Any fixed commander in the map rejects the request; only a Random setting allows
                // a choice.
                if (startingWielderSetting != CommanderReference.Random)
                {
                    return Fail(ValidationResult.Code.StartingPartySettingCantRandomize);
                }
                
                // Human teams must not be ready, and the sender must own them unless the request
                // is server-created; AI teams can only be changed by the host.
                if (teamLobbyState.AiMode == AiMode.Off)
                {
                    if (teamLobbyState.IsReadyToStart)
                    {
                        return Fail(ValidationResult.Code.TeamAlreadyReady);
                    }

                    if (!info.isServerCreatedRequest && _facade.GetClientForTeam(request.TeamId) != clientID)
                    {
                        return Fail(ValidationResult.Code.NotYourTeam);
                    }
                }
                else
                {
                    if (!_facade.IsHosting)
                    {
                        return Fail(ValidationResult.Code.NotHosting);
                    }
                }
                
                return Succeed();
            }
        }

        public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
        {
            protected override void Build(Request request, int clientID)
            {
                Add(new Response(request.TeamId, request.Reference));
            }
        }

        public class Response : ICommandResponse
        {
            public int TeamId;
            public CommanderReference Reference;

            public Response(int teamId, CommanderReference reference)
            {
                TeamId = teamId;
                Reference = reference;
            }
        }

        public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
        {
            [Inject] private ICommonLobbyFacade _facade;

            protected override void Execute(Response response, ExecutorInfo info)
            {
                // Stores the reference as sent, so the team's commander is whatever the request
                // named.
                _facade.GetTeamState(response.TeamId).StartingCommander = response.Reference;
            }
        }
    }
}
