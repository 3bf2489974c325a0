/*
 * Checks whether a team has lost because a commander named in one of its "commander can't die"
 * lose conditions is dead, and if so turns that into a generic lose-condition-fulfilled request.
 * The validator and the response builder run the same two queries: the map's lose conditions of
 * this type for the team, and the team's dead commanders. The validator succeeds only when some
 * condition's commander is among the dead. The builder then repeats the search to pick that
 * commander and put its localized name into the lose message.
 */
using System.Collections.Generic;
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
    public class CommanderCantDieLoseConditionCommand : ICommandContainer
    {
        /// <summary>
        /// Failure codes returned by the validator; they start at 10, and 12 is also used when dead
        /// commanders exist but none is named by a condition.
        /// </summary>
        public const byte TeamIsAlreadyDead  = 10;
        public const byte ConditionIsNotActive  = 11;
        public const byte WieldersAreNotDead  = 12;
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
                // Only the server may raise this check; a client-sent request fails with no
                // specific code.
                if (!info.isServerCreatedRequest)
                    return Fail();

                // Every lose condition of this type defined for the team, possibly several, each
                // naming one commander reference.
                AdventureMapMetadata.LoseCondition[] conditions = _adventureFacade.Level.GetMap().Metadata.LoseConditionDefinitions.Where(x => x.Team == request.TeamId && x.Type == LoseConditionType.CommanderCantDie).ToArray();
                if (!conditions.Any())
                    return Fail(ConditionIsNotActive);
                
                ITeamState team = _adventureFacade.Teams.Get(request.TeamId);
                if (!team.IsAlive)
                    return Fail(TeamIsAlreadyDead);
                
                if (team.GetIsNeutral())
                    return Fail(TeamIsNeutral);
                
                // Team commanders from GetForTeam(teamId, true, false), kept only if not alive.
                List<ICommanderState> wielders = _adventureFacade.Commanders.GetForTeam(request.TeamId, true, false).Where(x => !x.IsAlive).ToList();
                if (!wielders.Any())
                    return Fail(WieldersAreNotDead);

                // Succeeds on the first condition whose commander is among the dead ones, so one
                // dead named commander is enough even if others live.
                foreach (AdventureMapMetadata.LoseCondition condition in conditions)
                {
                    if (wielders.FirstOrDefault(x => x.Reference == condition.Commander) != null)
                        return Succeed();
                }

                return Fail(WieldersAreNotDead);
            }
        }

        public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
        {
            [Inject] private ICommonAdventureFacade _adventureFacade;
            [Inject] private ILocalizationHandler _localization;
            [Inject] private IWielderLookup _lookup;
            
            protected override void Build(Request request, int clientID)
            {
                // Same filtering as the validator, so the builder finds the commander that let
                // validation pass.
                AdventureMapMetadata.LoseCondition[] conditions = _adventureFacade.Level.GetMap().Metadata.LoseConditionDefinitions.Where(x => x.Team == request.TeamId && x.Type == LoseConditionType.CommanderCantDie).ToArray();
                
                List<ICommanderState> wielders = _adventureFacade.Commanders.GetForTeam(request.TeamId, true, false).Where(x => !x.IsAlive).ToList();

                ICommanderState commander = null;
                // Loop stops at the first match; with several dead named commanders, the one from
                // the earliest condition is reported.
                foreach (AdventureMapMetadata.LoseCondition condition in conditions)
                {
                    commander = wielders.FirstOrDefault(x => x.Reference == condition.Commander);
                    if (commander != null)
                        break;
                }

                // The commander's reference is resolved through the wielder lookup to a name key,
                // then localized.
                string wielderName = _localization.GetText(_lookup.Get(commander.Reference).NameKey);
                
                // Hands the real losing work to LoseConditionFulfilledCommand, with the dead
                // commander's name filled into the message.
                Add(new LoseConditionFulfilledCommand.Request(request.TeamId, LoseConditionType.CommanderCantDie, _localization.GetText("GameModes/LoseConditionFulfilled/WielderDied", wielderName)));
            }
        }
    }
}
