/*
 * Carries out a team's loss once a specific lose condition has fired. The validator rejects dead
 * and neutral teams and anything not sent by the server. The builder sends clients a response with
 * the condition, its message and the map's custom lose text, then queues unclaiming of every
 * claimable entity the team owns and finally a request to kill the team. On each client the
 * response only bumps the finished-games counter in client settings.
 */
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using SongsOfConquest.Client.Settings;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Map;
using Zenject;
using System.Linq;

namespace SongsOfConquest.Common.Adventure 
{
    public class LoseConditionFulfilledCommand : ICommandContainer
    {
        public const byte TeamIsAlreadyDead = 10;
        public const byte TeamIsNeutral = 13;

        public class Request : ICommandRequest
        {
            public int TeamId;
            public LoseConditionType Condition;
            public string LoseConditionText;

            public Request(int teamId, LoseConditionType condition, string loseConditionText)
            {
                TeamId = teamId;
                Condition = condition;
                LoseConditionText = loseConditionText;
            }
        }
        
        public class RequestValidator : AbstractCommandRequestValidator<Request>
        {
            [Inject] private ICommonAdventureFacade _facade;
            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
            {
                ITeamState state = _facade.Teams.Get(request.TeamId);
                if (!state.IsAlive)
                    return Fail(TeamIsAlreadyDead);

                if (request.TeamId == -1 || state.GetIsNeutral())
                    return Fail(TeamIsNeutral);

                // Passes only when the server created the request.
                return new ValidationResult(info.isServerCreatedRequest);
            }
        }

        public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
        {
            [Inject] private ICommonAdventureFacade _adventureFacade;

            protected override void Build(Request request, int clientID)
            {
                // Processed on clients only; the map's custom lose text is attached beside the
                // condition-specific message.
                Add(new Response(request.TeamId, request.Condition, request.LoseConditionText, _adventureFacade.Level.GetMap().Metadata.CustomLoseText), ResponseProcessType.Client);
                
                // Owned entities are copied into an array before any unclaim requests are queued.
                IMapEntity[] ownedEntities = _adventureFacade.MapEntities.GetAllOwnedEntities(request.TeamId).ToArray();
                
                foreach (IMapEntity ownedEntity in ownedEntities)
                {
                    // Entities without a claimable component are left alone.
                    if(ownedEntity.HasComponent<IClaimableComponent>())
                        Add(new UnclaimMapEntityCommand.Request(ownedEntity.Id));
                }

                // Queued after all unclaims, so the team is killed last.
                Add(new KillTeamCommand.Request(request.TeamId));
            }
        }
        
        public class Response : ICommandResponse
        {
            public int TeamId;
            public LoseConditionType Condition;
            public string LoseConditionText;
            public string CustomText;

            public Response(int teamId, LoseConditionType condition, string loseConditionText, string customText)
            {
                TeamId = teamId;
                Condition = condition;
                LoseConditionText = loseConditionText;
                CustomText = customText;
            }
        }
        
        public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
        {
            [Inject] private IClientSettings _clientSettings;
            protected override void Execute(Response response, ExecutorInfo info)
            {
                // Counts every fulfilled lose condition received by this client, whichever team
                // lost.
                _clientSettings.TotalAdventureGamesFinishedCount += 1;
            }
        }
    }
}
