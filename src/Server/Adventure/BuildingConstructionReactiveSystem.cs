/*
 * Advances construction on each non-neutral team's build sites at most once per round, triggered
 * by end-of-turn and turn-style updates. A set of team ids records which teams have already
 * advanced this round. A new round clears the set, and a completed client sync fills it with all
 * current teams, so no team advances again until the next new round.
 */
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Server.Gamestate;
using SongsOfConquest.Server.ServerSystem;
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Common;

namespace SongsOfConquest.Server.Adventure
{
    public class BuildingConstructionReactiveSystem : AbstractReactiveSystem
    {
        private IServerAdventureFacade _adventureFacade;
        private IServerCommandProcessor _commandProcessor;
        /// <summary>
        /// Teams listed here are skipped by UpdateConstructions until a new round clears the set.
        /// </summary>
        private ISet<int> _teamsThatHaveConstructedThisRound;

        public BuildingConstructionReactiveSystem(IServerAdventureFacade adventureFacade, IServerCommandProcessor commandProcessor)
        {
            _adventureFacade = adventureFacade;
            _commandProcessor = commandProcessor;
            _teamsThatHaveConstructedThisRound = new HashSet<int>();
        }

        public override void HandleResponseExecuted(ICommandResponse response)
        {
            switch (response)
            {
                case SyncAdventureStateAllClientsCompleteCommand.Response sync:
                    HandleAllClientsSynced();
                    break;
                case EndAdventureTurnCommand.Response endTurnResponse:
                    HandleEndAdventureTurnCommand(endTurnResponse);
                    break;
                case UpdateAndResortTurnStyleCommand.Response styleChanged:
                    HandleUpdateTurnStyleCommand(styleChanged);
                    break;
            }
        }

        private void HandleAllClientsSynced()
        {
            // After a sync every current team counts as already constructed, which blocks a second
            // progress step in the same round.
            _teamsThatHaveConstructedThisRound.UnionWith(_adventureFacade.Teams.CurrentTeams.Select(t => t.Id));
        }

        private void HandleEndAdventureTurnCommand(EndAdventureTurnCommand.Response endTurnResponse)
        {
            if(endTurnResponse.IsNewRound)
            {
                // Clearing before the loop lets each team advance once in the new round. For
                // example, on round 3's first end turn team 1 is added and its sites progress; a
                // later end turn in round 3 finds it present and skips it.
                _teamsThatHaveConstructedThisRound.Clear();
            }

            foreach(var team in _adventureFacade.Teams.CurrentTeams)
            {
                UpdateConstructions(team);
            }
        }

        private void HandleUpdateTurnStyleCommand(UpdateAndResortTurnStyleCommand.Response response)
        {
            foreach (var team in _adventureFacade.Teams.CurrentTeams)
            {
                UpdateConstructions(team);
            }
        }

        private void UpdateConstructions(ITeamState team)
        {
            if(team.GetIsNeutral())
            {
                return;
            }

            // HashSet.Add returns false when the id is already present, so checking and marking
            // happen in one step.
            if(!_teamsThatHaveConstructedThisRound.Add(team.Id))
            {
                return;
            }

            // ToList takes a snapshot of the build sites before the progress requests are issued.
            foreach (var entity in _adventureFacade.MapEntities.GetAllOwnedEntitiesWithinCategory(team.Id, MapEntityCategory.BuildSite).ToList())
            {
                _commandProcessor.ProcessServerRequest(new UpdateConstructionProgressCommand.Request(entity.Id));
            }
        }
    }
}
