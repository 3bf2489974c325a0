/*
 * Builds per-commander recruitment choices for a team. For each of the team's commanders it adds
 * one recruitment-location option for every recruitment entity that commander owns. It then adds
 * one mule-target option pairing that commander with each other commander of the team, so three
 * commanders and no recruitment entities give 3 × 2 = 6 mule options. Options come from the shared
 * pool, and the list is rebuilt on each call.
 */
using System.Collections.Generic;
using Fennelia.UtilityAI;
using Fennelia.UtilityAI.Blackboard;
using Fennelia.Utilities;
using SongsOfConquest.Common.Ai.Adventure.Options;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Gamestate;
using Zenject;

namespace SongsOfConquest.Common.Ai.Adventure
{
    public class AiRecruitmentLocationProvider : IAiOptionProvider<ITeamState>
    {
        [Inject]
        IAiPool _aiPool;

        [Inject]
        ICommonAdventureFacade _adventureFacade;

        [Inject]
        AdventureDecisionInput _decisionInput;

        List<IAiOption<IDecisionInput>> _options = new List<IAiOption<IDecisionInput>>();

        public Async<IEnumerable<IAiOption<IDecisionInput>>> GetOptions(ITeamState team)
        {
            _options.Clear();

            foreach (ICommanderState commander in _adventureFacade.Commanders.GetForTeam(team.Id))
            {
                foreach (IMapEntity entity in _decisionInput.GetOwnedRecruitmentEntities(commander))
                {
                    var option = _aiPool.Option.Take<CommanderRecruitmentLocationOption>();
                        
                    option.Reinitialize(commander, entity);
                            
                    _options.Add(option);
                } 
                AddMuleOptions(team, commander);
            }

            return Async<IEnumerable<IAiOption<IDecisionInput>>>.MakePrecompleted(_options);
        }

        /// <summary>
        /// The commander passed in as mule is skipped as its own target, so a team with a single
        /// commander gets no mule options.
        /// </summary>
        void AddMuleOptions(ITeamState team, ICommanderState mule)
        {
            foreach (ICommanderState commander in _adventureFacade.Commanders.GetForTeam(team.Id))
            {
                if(commander.Id == mule.Id) continue;

                var option = _aiPool.Option.Take<CommanderSelectMuleTargetOption>();
                
                option.Reinitialize(mule, commander);
                        
                _options.Add(option);
            } 
        }
    }
}
