/*
 * Builds the team-level AI options for bringing commanders onto the map: reviving dead commanders
 * and recruiting faction commanders, each at every town or settlement the team owns. Options are
 * drawn from the shared AI pool and reinitialized, and the results are returned as an
 * already-completed Async.
 */
using System.Collections.Generic;
using System.Linq;
using Fennelia.UtilityAI;
using Fennelia.Utilities;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using Zenject;

namespace SongsOfConquest.Common.Ai.Adventure
{
    public class AiRecruitmentProvider : IAiOptionProvider<ITeamState>
    {
        [Inject] private readonly IAiPool _aiPool;
        [Inject] private readonly ICommonAdventureFacade _adventureFacade;
        [Inject] private readonly IWielderLookup _wielderLookup;

        public Async<IEnumerable<IAiOption<IDecisionInput>>> GetOptions(ITeamState team)
        {
            // The same list instance is cleared and returned on every call, so a caller holding an
            // earlier result sees it replaced.
            _options.Clear();
            _options.AddRange(GetBuyAndReviveCommanderOptions(team));
            
            return Async<IEnumerable<IAiOption<IDecisionInput>>>.MakePrecompleted(_options);
        }

        private IEnumerable<IAiOption<IDecisionInput>> GetBuyAndReviveCommanderOptions(ITeamState team)
        {
            var entities = _adventureFacade.MapEntities.GetAllOwnedEntities(team.Id);

            var commanderStates =
                _adventureFacade.Commanders.GetForTeam(team.Id, true, false)
                .Where(c => !(c.IsAlive || _adventureFacade.Teams.IsBanned(team.Id, c.Reference)));
            var commanders = _wielderLookup.GetByFaction(team.FactionIndex)
                .Select(c => new CommanderReference(c))
                .Where(c => !_adventureFacade.Teams.IsBanned(team.Id, c));

            // Creates one revive option per dead, non-banned commander per revive location. For
            // example, 2 towns and 1 dead commander give 2 options, and 3 eligible faction
            // commanders add 6 recruit options below, 8 in all.
            var options = entities.Where(IsReviveLocation).SelectMany((entity)=>
            {
                return commanderStates.Select((deadCommander) =>
                {
                    var reviveOption = _aiPool.Option.Take<Options.ReviveCommanderOption>();
                    reviveOption.Reinitialize(team, deadCommander, entity);
                    return reviveOption as IAiOption<IDecisionInput>;
                });
            }).ToList();
            // Recruit candidates are every non-banned wielder of the faction, with no filter on
            // whether that commander is already alive.
            options.AddRange(commanders
                .SelectMany(fc =>
                    entities.Where(IsReviveLocation)
                        .Select(entity =>
                        {
                            var recruitOption = _aiPool.Option.Take<Options.RecruitCommanderOption>();
                            recruitOption.Reinitialize(team, fc, entity);
                            return recruitOption;
                        })
                )
            );
            
            return options;
        }
        
        private bool IsReviveLocation(IMapEntity entity)
        {
            return entity.Category == MapEntityCategory.Town || entity.Category == MapEntityCategory.Settlement;
        }
        
        private List<IAiOption<IDecisionInput>> _options = new List<IAiOption<IDecisionInput>>();
    }
}
