/*
 * Decides whether a team loses by the default rule: it can't buy commanders anywhere and either
 * has no commanders or has run out of grace rounds. When it passes, the builder forwards a
 * lose-condition-fulfilled request with an empty message. The grace period is counted from the
 * round stored on the team state when it lost the ability to buy commanders.
 */
using Fennelia.GameConfig;
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Map;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Adventure 
{
    public class DefaultLoseConditionCommand : ICommandContainer
    {
        public const byte TeamIsAlreadyDead = 10;
        public const byte TeamCanBuyCommanders = 11;
        public const byte TeamHasAliveCommanders = 12;
        public const byte TeamIsNeutral = 13;

        public class Request : ICommandRequest
        {
            public int TeamId;
            public bool SkipDeathRoundCounter;

            public Request(int teamId, bool skipDeathRoundCounter)
            {
                TeamId = teamId;
                SkipDeathRoundCounter = skipDeathRoundCounter;
            }
        }
        
        public class RequestValidator : AbstractCommandRequestValidator<Request>
        {
            [Inject] private ICommonAdventureFacade _adventureFacade;
            [Inject] private IGameConfig _config;

            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
            {
                // Team -1 is turned away before it is used for a team lookup.
                if (request.TeamId == -1)
                    return Fail(TeamIsNeutral);

                ITeamState teamState = _adventureFacade.Teams.Get(request.TeamId);
                if (!teamState.IsAlive)
                    return Fail(TeamIsAlreadyDead);
                
                if (teamState.GetIsNeutral())
                    return Fail(TeamIsNeutral);
                
                if(_adventureFacade.MapEntities.CanPurchaseCommanderFromAnyMapEntity(request.TeamId))
                    return Fail(TeamCanBuyCommanders);

                // If no loss round is recorded (-1), the current round is used, giving a full
                // counter. Example: maxRounds 5, lost in round 3, now round 6: 5 - min(5, 3) = 2
                // rounds left; in round 9 it is 5 - min(5, 6) = 0.
                int death = teamState.RoundWhenLostAbilityToPurchaseCommander == -1 ? _adventureFacade.Teams.CurrentRound : teamState.RoundWhenLostAbilityToPurchaseCommander;
                int maxRounds = _config.GetValue("general.roundsUntilDeathWithoutTown", 5);
                int roundCounter = maxRounds - Mathf.Min(maxRounds, (_adventureFacade.Teams.CurrentRound - death));
                
                // A team with commanders survives while rounds remain; with SkipDeathRoundCounter
                // set, having any commander always blocks the loss, whatever the counter.
                if(_adventureFacade.Commanders.GetForTeam(request.TeamId, false, false).Length > 0)
                    if(roundCounter > 0 || request.SkipDeathRoundCounter)
                        return Fail(TeamHasAliveCommanders);

                // Validation passes only for server-created requests; client requests fail here
                // with no code.
                return new ValidationResult(info.isServerCreatedRequest);
            }
        }

        public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
        {

            protected override void Build(Request request, int clientID)
            {
                Add(new LoseConditionFulfilledCommand.Request(request.TeamId, LoseConditionType.Default, string.Empty));
            }
        }
    }
}
