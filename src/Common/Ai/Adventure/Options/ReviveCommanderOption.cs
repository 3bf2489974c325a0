/*
 * Scores reviving one dead commander at a map entity, as a pooled utility option. Reinitialize
 * stores the commander and entity, and looks the team up from the commander's own TeamId. It then
 * takes a ReviveCommanderAction from the pool, which CanExecute and Execute defer to.
 * InitConsiderations registers a commander cap that main commanders bypass, and a revive need rule
 * whose rank depends on living commanders and cost, with a budget veto. It also registers explore
 * and recruitment scores for the location, and a large boost when a mule would be revived where
 * the living main commander can be reached.
 */
using System.Linq;
using JetBrains.Annotations;
using SongsOfConquest.Common.Ai.Adventure.Action;
using SongsOfConquest.Common.Ai.Debug;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.UI;
using SongsOfConquest.Regions;
using Zenject;
using UnityEngine;
using Fennelia.UtilityAI;
using SongsOfConquest.Common.Economy;

namespace SongsOfConquest.Common.Ai.Adventure.Options {
    public class ReviveCommanderOption : PoolableAdventureOption, IReinitializable<ITeamState, ICommanderState, IMapEntity>, IAiOptionDebugDetails
    {
        /// <summary>
        /// Injected budget, checked against the revive cost under the priority from
        /// GetBudgetPriority.
        /// </summary>
        [Inject] private PriorityBudget _budget;
        private readonly ICommonAdventureFacade _adventureFacade;
        private ReviveCommanderAction _action;

        private IMapEntity _mapEntity;
        private ITeamState _team;
        private ICommanderState _commander;

#region Properties
        /// <summary>
        /// Reads the pooled action, so it needs Reinitialize first; after Dispose the reference is
        /// null.
        /// </summary>
        public override bool CanExecute => _action.CanExecute;
        public override int InitialPoolCount => 4;
#endregion
        
        public ReviveCommanderOption(ICommonAdventureFacade adventureFacade)
        {
            _adventureFacade = adventureFacade;
        }
        
        public void Reinitialize(ITeamState team, ICommanderState commander, IMapEntity mapEntity)
        {
            _commander = commander;
            _mapEntity = mapEntity;
            // The team comes from the commander's TeamId rather than from the team argument.
            _team = _adventureFacade.Teams.Get(_commander.TeamId);
            
            _action = AiPool.Action.Take<ReviveCommanderAction>();
            _action.Reinitialize(_commander, _mapEntity);
        }

        protected override void InitConsiderations()
        {
            Consider("Max Amount", input =>
            {
                // A main commander is never capped by this rule.
                if (_commander.Ai.Role.SelectedRole == AiRole.MainCommander)
                    return UtilityCalculation.Indifferent;
                
                var maxArmyCount = 0;
                var mapWidth = input.AdventureFacade.Level.Width;
                switch (mapWidth)
                {
                    case < 100:
                        maxArmyCount = 4;
                        break;
                    case < 150:
                        maxArmyCount = 5;
                        break;
                    case < 200:
                        maxArmyCount = 7;
                        break;
                    default:
                        maxArmyCount = 9;
                        break;
                }
                
                var ownedTownCount = input.AdventureFacade.MapEntities.GetAllOwnedEntitiesWithinCategory(_team.Id, MapEntityCategory.Town).Count();
                var ownedSettlementCount = input.AdventureFacade.MapEntities.GetAllOwnedEntitiesWithinCategory(_team.Id, MapEntityCategory.Settlement).Count();
                // For example, width 120 gives 5, and with 1 town and 0 settlements the cap
                // becomes min(5, 2) = 2.
                maxArmyCount = Mathf.Min(maxArmyCount, ownedTownCount + ownedSettlementCount + 1);
                
                var commanderCount = input.AdventureFacade.Commanders.GetForTeam(_team.Id, false).Length;
                return commanderCount >= maxArmyCount ? UtilityCalculation.ThrowAway : UtilityCalculation.Indifferent;
            });
            
            Consider("Revive wielder need", input =>
            {
                // Score is Sometimes plus level / 100, so a level 12 commander adds 0.12.
                var score = (float)AiUtilityScore.Sometimes + _commander.Level / 100f;
                var rank = 40;
                
                var dataValue = input.CommanderRevive.Get(_commander);
                // Rank is 80 when no commanders are alive and 60 when reviving is free. A paid
                // revive keeps rank 40 only if the budget allows it under the chosen priority;
                // otherwise it is thrown away.
                if (dataValue.NumberOfAliveCommanders == 0)
                    rank = 80;
                else if (dataValue.ReviveCost.IsFree())
                    rank = 60;
                else if(!_budget.CanSpend(_team, dataValue.ReviveCost, GetBudgetPriority(input)))
                    return UtilityCalculation.ThrowAway;
                    
                var calc = TakeCalculation(40);
                calc.Score = score;
                calc.Rank = rank;
                return calc;
            });

            Consider("Has goodies to claim at location", input =>
            {
                var region = input.Terrain.GetRegion(_mapEntity);
                // Uses this commander's explore score for the entity's region, floored at 0.1.
                var exploreValue = input.RegionExploreScore.Get(_commander, region);
                var calc = TakeCalculation(40);
                calc.Score = Mathf.Max((float)exploreValue.Score, 0.1f);
                return calc;
            });
            
            Consider("Army recruitment score at location", input =>
            {
                var dataValue = input.CommanderRecruitmentScoreAtEntity.Get(_commander, _mapEntity);
                var calc = TakeCalculation(40);
                // Uses the recruitment score for this commander at the entity, floored at 0.1.
                calc.Score = Mathf.Max(dataValue.RecruitmentScore, 0.1f);
                return calc;
            });
            
            Consider("Prioritise location where the mule can reach the main commander", input =>
            {
                // Applies only to mules, and only while a living main commander exists.
                if (_commander.Ai.Role.SelectedRole != AiRole.Mule)
                    return UtilityCalculation.Indifferent;
                
                var mainCommander = input.GetMainCommander(_team);
                if (mainCommander == null || !mainCommander.IsAlive)
                    return UtilityCalculation.Indifferent;
                
                var region = input.Terrain.GetRegion(_mapEntity);
                var otherRegion = input.Terrain.GetRegion(mainCommander);
                var inRegion = region.Id == otherRegion.Id;
                // Outside the shared region, reachability means a non-empty safe path to the main
                // commander's position.
                if(!inRegion)
                    inRegion = input.NearestSafeRegionPath.Get(_commander, region, otherRegion, mainCommander.Position).Path.Any();

                if (inRegion)
                {
                    var calc = TakeCalculation(40);
                    calc.Score = (float)AiUtilityScore.Always;
                    // A multiplier of 1000 makes a reachable revive site outweigh other locations.
                    calc.Multiplier = 1000;
                    return calc;
                }

                return UtilityCalculation.Indifferent;
            });
        }
        
        /// <summary>
        /// Selects the all-commanders-dead priority when none are alive, otherwise the normal
        /// commander recruitment priority.
        /// </summary>
        private uint GetBudgetPriority(AdventureDecisionInput input)
        {
            var dataValue = input.CommanderRevive.Get(_commander); 
            return dataValue.NumberOfAliveCommanders == 0 ? BudgetPriority.AllCommandersDeadCommanderRecruitment : BudgetPriority.CommanderRecruitment;
        }

        public override Fennelia.Utilities.Async Execute()
        {
            _action.Execute();
            
            return Fennelia.Utilities.Async.MakePrecompleted();
        }
        
        /// <summary>
        /// Only the action reference is cleared; other fields stay until the next Reinitialize.
        /// </summary>
        public override void Dispose()
        {
            _action = null;
        }

        public IDetails DebugDetails => new NormalisedScoreAiDebugDetails(Name, this);
        public override string Name => $"Revive {PrettyDebug(_commander)} at {PrettyDebug(_mapEntity)}";
        public override byte Icon => (byte)CommandPanelCategoryIcon.CommanderRecruit;
        /// <summary>
        /// Taken from the commander rather than from the stored team.
        /// </summary>
        public override int TeamId => _commander.TeamId;
    }
}
