/*
 * Changes which partnership a team belongs to in the lobby. A request goes through the validator,
 * the builder echoes it unchanged into one response, and the executor writes the index onto the
 * team's lobby state. Beyond the loading, ready and ownership rules, a team cannot be changed when
 * the current map forces a partnership for it.
 */
using System.Linq;
using Fennelia.Networking;
using SongsOfConquest.Common.Ai;
using SongsOfConquest.Common.Map;
using Zenject;

namespace SongsOfConquest.Common.Lobby.Commands
{
    public class SetPartnershipIndexLobbyCommand : ICommandContainer
    {
        public class Request : ICommandRequest
        {
            public int TeamId;
            public int PartnershipIndex;

            public Request(int teamId, int partnershipIndex)
            {
                TeamId = teamId;
                PartnershipIndex = partnershipIndex;
            }
        }

        public class RequestValidator : AbstractCommandRequestValidator<Request>
        {
            [Inject] private ICommonLobbyFacade _facade;

            /// <summary>
            /// Fails while loading or, on the client, once the local player is ready. AI teams may
            /// only be changed by the host; human teams only by the client that owns them.
            /// </summary>
            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
            {
                if (_facade.StateType == LobbyStateType.Loading)
                {
                    return Fail();
                }
                
                // This check is made only outside server validation, so the server does not reject
                // a request because of its own local ready state.
                if (!info.isValidatingOnServer && _facade.LocalIsReady)
                {
                    return Fail();
                }

                var teamLobbyState = _facade.GetTeamState(request.TeamId);
                if (teamLobbyState.AiMode != AiMode.Off
                    && !_facade.IsHosting)
                {
                    return Fail();
                }

                if (teamLobbyState.AiMode == AiMode.Off)
                {
                    // For a human team the sender's clientID must match the client assigned to the
                    // team; a host sending for another player's team fails here.
                    if (_facade.GetClientForTeam(request.TeamId) != clientID)
                    {
                        return Fail();
                    }
                }

                // FirstOrDefault returns null when the map lists no entry for the team, and that
                // counts as not forced; an entry set to NotForced also allows the change.
                var forcedPartnership =
                    _facade.CurrentMap.ForcedPartnerships.FirstOrDefault(fp => fp.Team == request.TeamId);
                if (forcedPartnership != null &&
                    forcedPartnership.Partnership != ForcedPartnershipSetting.NotForced)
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
                Add(new Response(request.TeamId, request.PartnershipIndex));
            }
        }

        public class Response : ICommandResponse
        {
            public int TeamId;
            public int PartnershipIndex;

            public Response(int teamId, int partnershipIndex)
            {
                TeamId = teamId;
                PartnershipIndex = partnershipIndex;
            }
        }

        public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
        {
            [Inject] private ICommonLobbyFacade _facade;

            protected override void Execute(Response response, ExecutorInfo info)
            {
                // Overwrites only the index on the team state returned for the id, leaving the
                // team's other fields as they are.
                _facade.GetTeamState(response.TeamId).PartnershipIndex = response.PartnershipIndex;
            }
        }
    }
}
