/*
 * Keeps a team's stored "round when it lost the ability to buy commanders" in step with whether it
 * can currently buy one from any map entity. The validator lets a request through only when that
 * state and the stored round disagree. The builder then sends either -1, clearing it, or the
 * current round, and each client writes the value into the team state. DefaultLoseConditionCommand
 * reads this round to count the rounds before a team dies.
 */
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Gamestate;
using Zenject;

namespace SongsOfConquest.Common.Adventure 
{
    public class SetRoundWhenLostAbilityToPurchaseCommandersCommand : ICommandContainer
    {
        public const byte TeamIsAlreadyDead = 10;
        public const byte RoundWhenLostIsAlreadySet = 11;
        public const byte TeamIsNeutral = 12;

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
            [Inject] private ICommonAdventureFacade _facade;
            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
            {
                // Team -1 is rejected before its state is fetched.
                if (request.TeamId == -1)
                    return Fail(TeamIsNeutral);

                ITeamState state = _facade.Teams.Get(request.TeamId);
                if (state.GetIsNeutral())
                    return Fail(TeamIsNeutral);
                
                if (!state.IsAlive)
                    return Fail(TeamIsAlreadyDead);

                bool canPurchaseCommanders = _facade.MapEntities.CanPurchaseCommanderFromAnyMapEntity(request.TeamId);
                // Fails when nothing would change: the team can still buy and nothing is stored
                // (-1), or it can't buy and a round is already stored. So a request passes only on
                // a change, e.g. the last town is lost, or buying becomes possible again.
                if ((canPurchaseCommanders && state.RoundWhenLostAbilityToPurchaseCommander == -1) ||
                    (!canPurchaseCommanders && state.RoundWhenLostAbilityToPurchaseCommander != -1))
                {
                    return Fail(RoundWhenLostIsAlreadySet);
                }


                // Allowed only for server-created requests.
                return new ValidationResult(info.isServerCreatedRequest);
            }
        }

        public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
        {
            [Inject] private ICommonAdventureFacade _facade;
            protected override void Build(Request request, int clientID)
            {
                // Re-checks buying ability at build time: -1 means it can buy again, otherwise the
                // current round is recorded as the start of the grace period.
                int round = _facade.MapEntities.CanPurchaseCommanderFromAnyMapEntity(request.TeamId) ? -1 : _facade.Teams.CurrentRound;
                Add(new Response(request.TeamId, round), ResponseProcessType.Client);
            }
        }
        
        public class Response : ICommandResponse
        {
            public int TeamId;
            public int RoundWhenLostAbilityToPurchaseCommanders;

            public Response(int teamId, int roundWhenLostAbilityToPurchaseCommanders)
            {
                TeamId = teamId;
                RoundWhenLostAbilityToPurchaseCommanders = roundWhenLostAbilityToPurchaseCommanders;
            }
        }
        
        public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
        {
            [Inject] private ICommonAdventureFacade _facade;
            protected override void Execute(Response response, ExecutorInfo info)
            {
                // Runs on clients only, writing the value straight onto that team's state.
                _facade.Teams.Get(response.TeamId).RoundWhenLostAbilityToPurchaseCommander = response.RoundWhenLostAbilityToPurchaseCommanders;
            }
        }
    }
}
