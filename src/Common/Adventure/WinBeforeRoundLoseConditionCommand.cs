/*
 * Makes a team lose once the round limit of one of its "win before round" lose conditions is
 * reached. The validator requires a server-created request, a living non-neutral team and at least
 * one such condition whose round is due. The builder repeats the same filter, takes the first
 * matching condition and forwards a lose-condition-fulfilled request whose localized message
 * includes that condition's round.
 */
using System.Linq;
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.Common.Map;
using static SongsOfConquest.Common.Map.MapFormat;
using Zenject;

namespace SongsOfConquest.Common.Adventure 
{
    public class WinBeforeRoundLoseConditionCommand : ICommandContainer
    {
        public const byte TeamIsAlreadyDead  = 10;
        public const byte RoundNotReached  = 12;
        public const byte TeamIsNeutral  = 13;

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
            [Inject] private ICommonAdventureFacade _adventureFacade;
            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
            {
                // Requests from clients fail with no specific code.
                if (!info.isServerCreatedRequest)
                    return Fail();
                
                ITeamState team = _adventureFacade.Teams.Get(request.TeamId);
                if (!team.IsAlive)
                    return Fail(TeamIsAlreadyDead);
                
                if (team.GetIsNeutral())
                    return Fail(TeamIsNeutral);
                
                // The + 1 makes the condition fire one round early. Example: Round 10 with current
                // round 9 gives 9 + 1 >= 10, so it succeeds.
                if (_adventureFacade.Level.GetMap().Metadata.LoseConditionDefinitions.Where(x => x.Team == request.TeamId && x.Type == LoseConditionType.WinBeforeRound && _adventureFacade.Teams.CurrentRound + 1 >= x.Round).ToArray().Any())
                    return Succeed();

                // Also used when the team has no condition of this type at all.
                return Fail(RoundNotReached);
            }
        }

        public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
        {
            [Inject] private ICommonAdventureFacade _adventureFacade;
            [Inject] private ILocalizationHandler _localization;
            
            protected override void Build(Request request, int clientID)
            {
                // First is applied to the validator's filter, which found at least one match; with
                // several due conditions, the earliest defined one supplies the round.
                AdventureMapMetadata.LoseCondition loseCondition = _adventureFacade.Level.GetMap().Metadata.LoseConditionDefinitions.Where(x => x.Team == request.TeamId && x.Type == LoseConditionType.WinBeforeRound && _adventureFacade.Teams.CurrentRound + 1 >= x.Round).ToArray().First();

                // The condition's round is passed as the argument of the localized "round reached"
                // text.
                Add(new LoseConditionFulfilledCommand.Request(request.TeamId, LoseConditionType.WinBeforeRound, _localization.GetText("GameModes/LoseConditionFulfilled/LoseRoundReached", loseCondition.Round)));
            }
        }
    }
}
