/*
 * Updates two per-team round flags: ready to end turn and in battle. A request carries one or more
 * team/action mappings. The validator rejects requests from clients not allowed to make a turn,
 * client requests that claim ForcedByServer, and requests in which every mapping would leave its
 * flag unchanged. The builder emits one response with all mappings, plus one
 * EndAdventureTurnCommand request per team being set ready, passing ForcedByServer along. The
 * executor applies each mapping to the facade's team state in array order.
 */
using System;
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using MapSettings = SongsOfConquest.Common.Lobby.MapSettings;
using Zenject;
using AdventureFacade = SongsOfConquest.Common.Gamestate.ICommonAdventureFacade;

namespace SongsOfConquest.Common.Adventure
{
    public class UpdateRoundDataCommand : ICommandContainer
    {
        public class Request : ICommandRequest
        {
            /// <summary>
            /// Starts as an empty array. Both constructors overwrite it, the second with whatever
            /// array its caller passes.
            /// </summary>
            public UpdateRoundDataMapping[] Mappings = Array.Empty<UpdateRoundDataMapping>();
            public bool ForcedByServer;

            /// <summary>
            /// Single-team convenience form. ForcedByServer is always false here.
            /// </summary>
            public Request(int teamId, UpdateRoundDataAction roundDataAction)
            {
#pragma warning disable CA2214
                Mappings = new[]
                {
                    new UpdateRoundDataMapping()
                    {
                        TeamId = teamId,
                        RoundDataAction = roundDataAction
                    }
                };
                ForcedByServer = false;
            }

            public Request(UpdateRoundDataMapping[] mappings, bool forcedByServer)
            {
                Mappings = mappings;
                ForcedByServer = forcedByServer;
            }
        }

        public class RequestValidator : AbstractCommandRequestValidator<Request>
        {
            [Inject] private AdventureFacade _adventureFacade;

            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
            {
                // Server-created requests skip the turn-permission check. Client requests must
                // come from a client that is allowed to make a turn.
                if (!info.isServerCreatedRequest && !_adventureFacade.Teams.IsClientAllowedToMakeTurn(clientID))
                {
                    return Fail();
                }

                // only server initiated commands can set forcedByServer.
                if (request.ForcedByServer && !info.isServerCreatedRequest)
                {
                    return Fail();
                }

                // Counts mappings whose team is already in the requested state. For example,
                // asking to set an already-ready team as ready adds one.
                int page = 0;
                foreach (var mapping in request.Mappings)
                {
                    AdventureTurnTeamData teamTurnData = _adventureFacade.Teams.GetTurnData(mapping.TeamId);

                    switch (mapping.RoundDataAction)
                    {
                        case UpdateRoundDataAction.SetTeamAsReady:
                            if (teamTurnData.IsReadyToEndTurn) page+=1;
                            break;
                        case UpdateRoundDataAction.SetTeamAsNotReady:
                            if (!teamTurnData.IsReadyToEndTurn) page+=1;
                            break;
                        case UpdateRoundDataAction.MarkTeamInBattle:
                            if (teamTurnData.IsCurrentlyInBattle) page+=1;
                            break;
                        case UpdateRoundDataAction.MarkTeamAsNotInBattle:
                            if (!teamTurnData.IsCurrentlyInBattle) page+=1;
                            break;
                        // An unknown action throws rather than failing validation.
                        default:
                            throw new ArgumentOutOfRangeException(
                                $"response.Action is not supported. Code is needed. Action:{mapping.RoundDataAction}");
                    }
                }

                // The request fails only when every mapping is a no-op. With three mappings of
                // which two are no-ops, the count is 2, not 3, so the request succeeds and all
                // three mappings are still sent. An empty Mappings array gives 0 == 0 and always
                // fails.
                if (page == request.Mappings.Length) return Fail();

                return Succeed();
            }
        }

        public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
        {
            protected override void Build(Request request, int clientID)
            {
                Add(new Response(request.Mappings));
                foreach (var mapping in request.Mappings)
                {
                    // Only SetTeamAsReady triggers an end-turn request; the other three actions
                    // change flags only.
                    if (mapping.RoundDataAction == UpdateRoundDataAction.SetTeamAsReady)
                    {
                        Add(new EndAdventureTurnCommand.Request(mapping.TeamId, request.ForcedByServer));
                    }
                }
            }
        }

        public class Response : ICommandResponse
        {
            public UpdateRoundDataMapping[] Mappings = Array.Empty<UpdateRoundDataMapping>();

            public Response(UpdateRoundDataMapping[] mappings)
            {
                Mappings = mappings;
            }
        }

        public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
        {
            [Inject] private AdventureFacade _adventureFacade;

            protected override void Execute(Response response, ExecutorInfo info)
            {
                // Mappings are applied in order, so a later mapping for the same team and flag
                // overrides an earlier one.
                foreach (var mapping in response.Mappings)
                {
                    var m = mapping;
                    switch (m.RoundDataAction)
                    {
                        case UpdateRoundDataAction.SetTeamAsReady:
                            _adventureFacade.Teams.SetReadyState(m.TeamId, true);
                            break;
                        case UpdateRoundDataAction.SetTeamAsNotReady:
                            _adventureFacade.Teams.SetReadyState(m.TeamId, false);
                            break;
                        case UpdateRoundDataAction.MarkTeamInBattle:
                            _adventureFacade.Teams.SetInBattleState(m.TeamId, true);
                            break;
                        case UpdateRoundDataAction.MarkTeamAsNotInBattle:
                            _adventureFacade.Teams.SetInBattleState(m.TeamId, false);
                            break;
                        default:
                            throw new ArgumentOutOfRangeException("response.Action is not supported. Code is needed. Action:" + m.RoundDataAction);
                    }
                }
            }
        }
    }
}
