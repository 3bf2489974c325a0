/*
 * Ends the game when a single partnership is left alive. The validator runs on the server and
 * accepts only server-created requests, and only when exactly one alive partnership remains. The
 * builder then names that partnership as winner through WinConditionCompletedCommand.
 */
using Fennelia.Networking;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Map;
using System.Linq;
using Zenject;

namespace SongsOfConquest.Common.Adventure
{
    public class LastTeamStandingWinConditionCommand : ICommandContainer
    {
        public class Request : ICommandRequest
        {
            public Request()
            {

            }
        }

        public class RequestValidator : AbstractCommandRequestValidator<Request>
        {
            [Inject]
            private ICommonAdventureFacade _adventureFacade;

            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
            {
                int aliveTeams = _adventureFacade.Teams.GetAlivePartnerships().Count();

                // Requiring a count of exactly 1 means zero survivors, or several, produce no win.
                return new ValidationResult(info.isValidatingOnServer && info.isServerCreatedRequest && aliveTeams == 1);
            }
        }

        public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
        {
            [Inject]
            private ICommonAdventureFacade _adventureFacade;

            protected override void Build(Request request, int clientID)
            {
                // First() is safe here only because validation already required exactly one alive
                // partnership; an empty sequence would throw.
                IPartnershipState winningTeam = _adventureFacade.Teams.GetAlivePartnerships().First();
                Add(new WinConditionCompletedCommand.Request(winningTeam.Id, AdventureWinCondition.LastTeamStanding));
            }
        }
    }
}
