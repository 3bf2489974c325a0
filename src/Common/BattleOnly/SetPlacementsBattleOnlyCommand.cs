/*
 * Applies the troop spawn-point choices sent by a client. Each placement takes effect only when
 * its troop exists and either the sender is on that troop's team or the team is AI-controlled.
 * Applying a placement also marks the team as having set placements. Once every team has placed or
 * is AI-run, an empty response is broadcast to signal that placement is complete.
 */
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using SongsOfConquest.Common.Ai;
using SongsOfConquest.Common.Battle;
using System.Linq;
using SongsOfConquest.Common.Gamestate;
using Zenject;

namespace SongsOfConquest.Common.BattleOnly
{
    public class SetPlacementsBattleOnlyCommand : ICommandContainer
    {
        public class Request : ICommandRequest
        {
            public BattleTroopPlacementDefinition[] Placements;
        }

        public class RequestValidator : AbstractCommandRequestValidator<Request>
        {
            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
            {
                // Every request passes validation; the per-troop permission filtering happens in
                // Build.
                return Succeed();
            }
        }
        
        public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
        {
            [Inject] 
            private IServerBattleOnlyLobbyFacade _facade;
            
            protected override void Build(Request request, int clientID)
            {
                foreach (var placementDefinition in request.Placements)
                {
                    var troopState = _facade.GetTroop(placementDefinition.TroopId);
                    // Placements that name an unknown troop id are skipped without affecting the
                    // rest.
                    if (troopState == null)
                    {
                        continue;
                    }
                    var team = _facade.GetTeamState(troopState.TeamId);

                    // A placement counts only for the sender's own team or for an AI team; any
                    // other placement is ignored.
                    if (!_facade.IsClientInTeam(troopState.TeamId, clientID) &&
                        team.AiMode != AiMode.On)
                    {
                        continue;
                    }

                    troopState.FormationIndex = placementDefinition.SpawnpointId;
                    // A single applied placement is enough to mark the whole team as placed.
                    team.HasSetPlacements = true;
                }

                // AI teams count as done even without placements: if human team 0 has placed and
                // team 1 is AI, the response is broadcast. With no teams at all, All returns true.
                bool allTeamsHaveSetTheirPlacements = _facade
                    .AllTeams
                    .All(x => x.HasSetPlacements || x.AiMode == AiMode.On);

                if (allTeamsHaveSetTheirPlacements)
                {
                    Add(new Response(), ResponseProcessType.Broadcast);
                }
            }
        }

        public class Response : ICommandResponse
        {
            
        }

        public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
        {
            protected override void Execute(Response response, ExecutorInfo info)
            {
                
            }
        }
    }
}
