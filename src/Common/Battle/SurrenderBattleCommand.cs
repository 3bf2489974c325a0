/*
 * Lets a team give up a battle by killing its own remaining troops. A request passes if the server
 * created it or the sending client belongs to the team, and the team must still be alive. The
 * builder emits a Response that changes nothing when executed, then one DamageBattleTroopCommand
 * request per living troop of that team.
 */
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Gamestate;
using Fennelia.Networking;
using Zenject;

namespace SongsOfConquest.Common.Battle
{
    public class SurrenderBattleCommand : ICommandContainer
    {
        public class Request : ICommandRequest
        {
            public int TeamId;

            public Request(int teamId)
            {
                TeamId = teamId;
            }
        }

        public class RequestValidator : AbstractCommandRequestValidator<Request>
        {
            [Inject] private ICommonBattleFacade _battleFacade;

            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
            {
                ITeamState state = _battleFacade.Teams.Get(request.TeamId);
                bool ownerOfValidRequest = _battleFacade.Teams.GetContainsClient(request.TeamId, clientID);
                return new ValidationResult(
                    (info.isServerCreatedRequest |
                    ownerOfValidRequest) &&
                    state.IsAlive);
            }
        }

        public class Response : ICommandResponse
        {
            public int TeamId;

            public Response(int teamId)
            {
                TeamId = teamId;
            }
        }

        public class ResponseBuilder : AbstractBattleCommandResponseBuilder<Request>
        {
            [Inject] private ICommonBattleFacade _battleFacade;

            protected override void BuildResponse(Request request, int clientID)
            {
                AddBattleResponse(new Response(request.TeamId));
                foreach (IBattleTroopState battleTroopState in _battleFacade.Troops.GetAliveTroopsForTeam(request.TeamId))
                {
                    // The damage is the troop's full stack health, MaxHealth times Size: a stack
                    // of 5 with 12 max health takes 60.
                    Add(new DamageBattleTroopCommand.Request(battleTroopState.Id,
                        battleTroopState.Stats.MaxHealth.GetValue() * battleTroopState.Stats.Size, DamageType.Unknown, -1, false));
                }
            }
        }

        public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
        {
            protected override void Execute(Response response, ExecutorInfo info)
            {
            }
        }
    }
}
