/*
 * Turns a server-created report that a commander reached the target entity into a win for that
 * commander's partnership. The validator accepts the request only when the server created it and
 * the current map lists FindTheEntity among its win conditions. The response builder resolves the
 * commander to its team, then to that team's partnership, and emits a WinConditionCompletedCommand
 * request naming that partnership.
 */
using Fennelia.Networking;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Map;
using System.Linq;
using Zenject;

namespace SongsOfConquest.Common.Adventure
{
    public class FindTheEntityWinConditionCommand : ICommandContainer
    {
        public class Request : ICommandRequest
        {
            public int CommanderId;
            public int EntityId;

            public Request(int commanderId, int entityId)
            {
                CommanderId = commanderId;
                EntityId = entityId;
            }
        }
        
        public class RequestValidator : AbstractCommandRequestValidator<Request>
        {
            [Inject]
            private ICommonAdventureFacade _adventureFacade;

            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
            {
                // Client-created requests fail, as do maps that do not list FindTheEntity.
                bool isServerCreatedRequestAndMapHasBeaconCondition = info.isServerCreatedRequest &&_adventureFacade.Level.GetMap().Metadata.WinConditions.Contains(AdventureWinCondition.FindTheEntity);
                return new ValidationResult(isServerCreatedRequestAndMapHasBeaconCondition);
            }
        }
        
        public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
        {
            [Inject]
            private ICommonAdventureFacade _adventureFacade;

            protected override void Build(Request request, int clientID)
            {
                // Commander and partnership are looked up again when the response is built, so the
                // winner is whichever partnership holds that commander's team at that point.
                var commanderTeamId = _adventureFacade.Commanders.Get(request.CommanderId).TeamId;
                var partnership = _adventureFacade.Teams.GetPartnershipByTeamId(commanderTeamId);
                Add(new WinConditionCompletedCommand.Request(partnership.Id, AdventureWinCondition.FindTheEntity));
            }
        }
    }
}
