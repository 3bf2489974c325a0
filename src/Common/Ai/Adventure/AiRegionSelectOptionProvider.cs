/*
 * Gathers region-level movement choices for one commander of a team per call. Commanders named by
 * mule entries on the blackboard are tried first. If none qualifies, each commander of the team is
 * tried in order, and the first one that is alive and not exhausted gets the options and ends the
 * search. That commander gets a wait option and, when it can move or interact, explore, offense,
 * defend, hunker-down, recruit and retreat options, each kind deduplicated by region id. Configure
 * must set the blackboard before GetOptions runs.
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
using SongsOfConquest.Regions;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Ai.Adventure
{
    public class AiRegionSelectOptionProvider : IAiOptionProvider<ITeamState>, IKnowledgeSource
    {
        /// <summary>
        /// Always true; nothing in this class changes it.
        /// </summary>
        public bool IsEnabled { get; } = true;
        
        /// <summary>
        /// Assigned by Configure; GetOptions and TryAddOptionsFor read it without a null check.
        /// </summary>
        public IBlackboard Blackboard { get; set; }
        
        readonly List<IAiOption<IDecisionInput>> _options = new List<IAiOption<IDecisionInput>>();
        /// <summary>
        /// Region ids already given an option of each kind for the current commander. Each set is
        /// cleared before a commander is tried, so one region gets at most one option per kind,
        /// while different kinds may share a region.
        /// </summary>
        readonly HashSet<int> _alreadyAddedForExplore = new HashSet<int>();
        readonly HashSet<int> _alreadyAddedForOffense = new HashSet<int>();
        readonly HashSet<int> _alreadyAddedForDefense = new HashSet<int>();
        readonly HashSet<int> _alreadyAddedForHunkerDown = new HashSet<int>();
        readonly HashSet<int> _alreadyAddedForRecruit = new HashSet<int>();
        readonly HashSet<int> _alreadyAddedForRetreat = new HashSet<int>();

        [Inject]
        readonly ICommonAdventureFacade _adventureFacade;

        [Inject]
        readonly IAiPool _aiPool;

        [Inject]
        readonly IAiTerrain _aiTerrain;

        [Inject]
        readonly AdventureDecisionInput _decisionInput;

        [Inject]
        readonly AdjacentExplorableRegions _adjacentExplorableRegions;

        public Async<IEnumerable<IAiOption<IDecisionInput>>> GetOptions(ITeamState team)
        {
            _options.Clear();
            
            foreach (MuleBlackboardObject muleBlackboardObject in Blackboard.GetObjects<MuleBlackboardObject>())
            {
                ICommanderState commander = _adventureFacade.Commanders.Get(muleBlackboardObject.MuleCommanderId);

                // A mule commander of another team is skipped, and the first one that gets options
                // stops the loop.
                if (commander.TeamId == team.Id && TryAddOptionsFor(team, commander)) break;
            }

            // A successful commander always adds at least a wait option, so an empty list here
            // means no mule commander qualified and the whole team is searched instead.
            if (!OptionsAdded())
            {
                foreach (ICommanderState commander in _adventureFacade.Commanders.GetForTeam(team.Id))
                {
                    if (TryAddOptionsFor(team, commander)) break;
                }
            }

            return Async<IEnumerable<IAiOption<IDecisionInput>>>.MakePrecompleted(_options);
        }

        bool TryAddOptionsFor(ITeamState team, ICommanderState commander)
        {
            // The sets are reset per commander because deduplication only applies within one
            // commander's options.
            ClearRedundancyCheck();

            // Dead commanders return false so the caller moves on to the next one.
            if (!commander.IsAlive) return false;

            IRegion<AdventureRegionData> region = _aiTerrain.GetRegion(commander);

            // An exhausted commander also returns false. A non-exhausted one returns true below
            // even if it cannot move, and then the wait option is its only option.
            if (!this.Blackboard.IsExhausted(commander))
            {
                var waitOption = _aiPool.Option.Take<CommanderWaitOption>();
                waitOption.Reinitialize(commander);
                _options.Add(waitOption);

                if (_decisionInput.CanMoveOrInteract(commander))     //check that the commander can receive orders, e.g. it's not stuck dead etc
                {
                    IRegion<AdventureRegionData> selectedRegion;
                    
                    // Any commander whose selected role is not main commander gets an option to go
                    // to the main commander's region, provided a living main commander exists.
                    if (commander.Ai.Role.SelectedRole != AiRole.MainCommander)
                    {
                        ICommanderState mainCommander = _decisionInput.GetMainCommander(team);

                        if (mainCommander != null && mainCommander.IsAlive)
                        {
                            AddMuleOption(commander, _aiTerrain.GetRegion(mainCommander));
                        } 
                    }
                    
                    // The current region is added first. If the selected region or a neighbour is
                    // the same region, its later explore option is dropped by the id check.
                    AddExploreOption(commander, region);
                    
                    if (TryGetSelectedRegion(commander, out selectedRegion))
                    {
                        AddExploreOption(commander, selectedRegion);
                    }
                    
                    // Add nearby explorable regions
                    foreach (IRegion<AdventureRegionData> neighbour in GetNearbyExplorableRegions(commander, region))
                    {
                        AddExploreOption(commander, neighbour);
                    }

                    // Add options to attack enemy capital and regions with own structures
                    foreach (IRegion<AdventureRegionData> neighbour in _aiTerrain.GetAttackableRegions(commander))
                    {
                        AddOffenseOption(commander, neighbour);
                    }

                    // Add options to defend own capital and capital structures
                    foreach (IRegion<AdventureRegionData> neighbour in _aiTerrain.GetDefendableRegions(commander))
                    {
                        AddDefendOption(commander, neighbour);
                    }

                    // Add hunker down options
                    foreach (IRegion<AdventureRegionData> region1 in _aiTerrain.GetHunkerDownRegions(commander))
                    {
                        AddHunkerDownOption(commander, region1);
                    }

                    // Recruit and retreat options target the region holding each recruitment
                    // entity, so two entities in the same region give one recruit and one retreat
                    // option.
                    foreach (IMapEntity entity in _decisionInput.GetOwnedRecruitmentEntities(commander))
                    {
                        IRegion<AdventureRegionData> entityRegion = _aiTerrain.GetRegion(entity);
                        AddRecruitOption(commander, entityRegion);
                        AddRetreatOption(commander, entityRegion);
                    }
                }

                return true;
            }

            return false;
        }

        void ClearRedundancyCheck()
        {
            _alreadyAddedForExplore.Clear();
            _alreadyAddedForOffense.Clear();
            _alreadyAddedForDefense.Clear();
            _alreadyAddedForHunkerDown.Clear();
            _alreadyAddedForRecruit.Clear();
            _alreadyAddedForRetreat.Clear();
        }

        bool OptionsAdded()
        {
            // True once any option exists, including a lone wait option.
            return _options.Any();
        }

        bool TryGetSelectedRegion(ICommanderState commander, out IRegion<AdventureRegionData> selectedRegion)
        {
            CommanderRegionDecisionInput.Data data = _decisionInput.CommanderRegion.Get(commander);
            
            // A dirty selection counts as none, so no explore option is added for it this call.
            if (data.SelectedRegion == null || data.SelectedRegionIsDirty)
            {
                selectedRegion = null;
                return false;
            }
            
            selectedRegion = data.SelectedRegion;
            return true;
        }

        IEnumerable<IRegion<AdventureRegionData>> GetNearbyExplorableRegions(ICommanderState commander, IRegion<AdventureRegionData> region)
        {
            // Neighbouring regions come from the injected AdjacentExplorableRegions lookup for
            // this commander and its current region.
            return _adjacentExplorableRegions.Get(commander, region).AdjacentRegions;
        }

        void AddExploreOption(ICommanderState commander, IRegion<AdventureRegionData> region)
        {
            // HashSet.Add returns false for an id already present, which skips the duplicate.
            if (!_alreadyAddedForExplore.Add(region.Id)) return;
            
            var exploreOption = _aiPool.Option.Take<CommanderExploreRegionOption>();
            exploreOption.Reinitialize(commander, region);
            _options.Add(exploreOption);
        }

        void AddMuleOption(ICommanderState commander, IRegion<AdventureRegionData> region)
        {
            // There is no redundancy set here because TryAddOptionsFor calls this at most once per
            // commander.
            var muleOption = _aiPool.Option.Take<CommanderMuleToRegionOption>();
            muleOption.Reinitialize(commander, region);
            _options.Add(muleOption);
        }

        void AddOffenseOption(ICommanderState commander, IRegion<AdventureRegionData> region)
        {
            if (!_alreadyAddedForOffense.Add(region.Id)) return;
            
            var offenseOption = _aiPool.Option.Take<CommanderOffenseRegionOption>();
            offenseOption.Reinitialize(commander, region);
            _options.Add(offenseOption);
        }

        void AddDefendOption(ICommanderState commander, IRegion<AdventureRegionData> region)
        {
            if (!_alreadyAddedForDefense.Add(region.Id)) return;
            
            var defendOption = _aiPool.Option.Take<CommanderDefendRegionOption>();
            defendOption.Reinitialize(commander, region);
            _options.Add(defendOption);
        }

        void AddHunkerDownOption(ICommanderState commander, IRegion<AdventureRegionData> region)
        {
            if (!_alreadyAddedForHunkerDown.Add(region.Id)) return;
            
            var hunkerDownOption = _aiPool.Option.Take<CommanderHunkerDownInRegionOption>();
            hunkerDownOption.Reinitialize(commander, region);
            _options.Add(hunkerDownOption);
        }

        void AddRecruitOption(ICommanderState commander, IRegion<AdventureRegionData> region)
        {
            if (!_alreadyAddedForRecruit.Add(region.Id)) return;
            
            var option = _aiPool.Option.Take<CommanderRecruitInRegionOption>();
            option.Reinitialize(commander, region);
            _options.Add(option);
        }

        void AddRetreatOption(ICommanderState commander, IRegion<AdventureRegionData> region)
        {
            if (!_alreadyAddedForRetreat.Add(region.Id)) return;
            
            var option = _aiPool.Option.Take<CommanderRetreatToRegionOption>();
            option.Reinitialize(commander, region);
            _options.Add(option);
        }

        public void Configure(IBlackboard blackboard)
        {
            // Must run before GetOptions so that Blackboard is not null.
            Blackboard = blackboard;
        }
    }
}
