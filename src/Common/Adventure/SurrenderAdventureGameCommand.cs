/*
 * Lets a team give up the adventure game. A client must be allowed to act and must belong to the
 * team, while the server may surrender any team. The request becomes a lose condition of type
 * Trigger for that team. It carries a localized message whose Name placeholder is filled with the
 * team's platform name.
 */
using Fennelia.Networking;
using SongsOfConquest;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.Common.Map;
using Zenject;


namespace SongsOfConquest.Common.Adventure
{
    public class SurrenderAdventureGameCommand : ICommandContainer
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
            [Inject] private ICommonAdventureFacade _facade;
            
            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
            {
                // Client requests must come from a client that is allowed to act now;
                // server-created requests skip both this check and the team membership check
                // below.
                if (!info.isServerCreatedRequest && !_facade.Teams.IsClientAllowedToMakeTurn(clientID))
                {
                    return Fail();
                }
                
                if (!info.isServerCreatedRequest && !_facade.Teams.GetContainsClient(request.TeamId, clientID))
                {
                    return Fail();
                }
                
                return Succeed();
            }
        }

        public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
        {
            [Inject] private ILocalizationHandler _localizationHandler;
            [Inject] private ICommonAdventureFacade _commonAdventureFacade;
            [Inject] private IPlatformNameManager _platformNameManager;
            
            protected override void Build(Request request, int clientID)
            {
                // The team's name is resolved when the response is built, and the anonymous
                // object's Name property fills the placeholder in the localized text.
                Add(new LoseConditionFulfilledCommand.Request(request.TeamId, LoseConditionType.Trigger, _localizationHandler.GetText("GameModes/LoseConditionFulfilled/Surrendered", new { Name = _platformNameManager.GetName(_commonAdventureFacade.Teams.Get(request.TeamId)) })));
            }
        }
    }
}
