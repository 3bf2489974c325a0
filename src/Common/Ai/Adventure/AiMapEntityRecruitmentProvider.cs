/*
 * Produces one army recruitment option for each map entity the team owns that can both recruit and
 * store troops. Each option comes from the shared pool and is rebound to its entity. The list is
 * rebuilt on every call and returned as an already completed result.
 */
using System.Collections.Generic;
using System.Linq;
using Fennelia.UtilityAI;
using Fennelia.UtilityAI.Blackboard;
using Fennelia.Utilities;
using SongsOfConquest.Common.Ai.Adventure.Options;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;
using Zenject;

namespace SongsOfConquest.Common.Ai.Adventure
{
    public class AiMapEntityRecruitmentProvider : IAiOptionProvider<ITeamState>
    {
        IList<IAiOption<IDecisionInput>> _options = new List<IAiOption<IDecisionInput>>();

        [Inject]
        readonly IAiPool _aiPool;

        [Inject]
        readonly ICommonAdventureFacade _adventureFacade;

        public Async<IEnumerable<IAiOption<IDecisionInput>>> GetOptions(ITeamState team)
        {
            _options.Clear();

            foreach (IMapEntity entity in _adventureFacade.MapEntities.GetAllOwnedEntities(team.Id))
            {
                // Both components are required, so an entity with a recruitment pool but no troop
                // storage, or the reverse, yields no option.
                if (entity.HasComponent<IRecruitmentPoolComponent>() && entity.HasComponent<ITroopStorageComponent>())
                {
                    var option = _aiPool.Option.Take<MapEntityArmyRecruitmentOption>();
                        
                    option.Reinitialize(entity);
                            
                    _options.Add(option);
                }
            }

            return Async<IEnumerable<IAiOption<IDecisionInput>>>.MakePrecompleted(_options);
        }
    }
}
