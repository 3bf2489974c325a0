/*
 * Scores whether a team should recruit a given commander at a map entity, as a pooled utility-AI
 * option. Reinitialize stores the team, the commander reference and the entity. It then takes a
 * RecruitCommanderAction from the action pool with the same values, and CanExecute and Execute
 * defer to that action. InitConsiderations registers three veto rules that can return ThrowAway:
 * too many commanders for the map and holdings, a dead commander on the team, and a crowded
 * region. It also registers three weighted rules: recruit need, unguarded gatherables nearby, and
 * affordable troops at the entity. Each rule reads the stored fields, so Reinitialize must run
 * before the considerations are evaluated.
 */
using System.Linq;
using JetBrains.Annotations;
using SongsOfConquest.Common.Ai.Adventure.Action;
using SongsOfConquest.Common.Ai.Debug;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.UI;
using Zenject;
using UnityEngine;
using Fennelia.UtilityAI;
using Fennelia.Utilities;
using UnityEngine.Rendering;

namespace SongsOfConquest.Common.Ai.Adventure.Options {
    public class RecruitCommanderOption : PoolableAdventureOption, IReinitializable<ITeamState, CommanderReference, IMapEntity>, IAiOptionDebugDetails
    {
        /// <summary>
        /// Injected budget; only the army recruitment consideration reads it, to learn what the
        /// team can spend under the ArmyRecruitment priority.
        /// </summary>
        [Inject] private PriorityBudget _budget;

        private RecruitCommanderAction _action;

        private ITeamState _team;
        private CommanderReference _commanderReference;
        private IMapEntity _mapEntity;
        
#region Properties
        /// <summary>
        /// Reads the pooled action, so it needs Reinitialize first; after Dispose the reference is
        /// null.
        /// </summary>
        public override bool CanExecute => _action.CanExecute;
        public override int InitialPoolCount => 8;
#endregion
        
        public void Reinitialize(ITeamState team, CommanderReference commanderReference,
            IMapEntity mapEntity)
        {
            _team = team;
            _commanderReference = commanderReference;
            _mapEntity = mapEntity;
            
            // A new action is taken from the pool on every Reinitialize, and Dispose only drops
            // the reference.
            _action = AiPool.Action.Take<RecruitCommanderAction>();
            _action.Reinitialize(_team, _commanderReference, _mapEntity);
        }

        public override Async Execute()
        {
            // The action runs synchronously, so an already completed Async is returned.
            _action.Execute();
            
            return Async.MakePrecompleted();
        }

        protected override void InitConsiderations()
        {
            // Caps the number of commanders first by map width, then by owned towns plus
            // settlements plus one. For example, width 160 gives 7, and with 1 town and 2
            // settlements the cap is min(7, 4) = 4. A team that already has 4 commanders is then
            // thrown away.
            Consider("Max Amount", input =>
            {
                var maxArmyCount = 0;
                var mapWidth = input.AdventureFacade.Level.Width;
                switch (mapWidth)
                {
                    // Relational cases are tested in order, so widths 100 to 149 fall to the
                    // second case and widths of 200 and above fall to the default.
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
                maxArmyCount = Mathf.Min(maxArmyCount, ownedTownCount + ownedSettlementCount + 1);
                
                var commanderCount = input.AdventureFacade.Commanders.GetForTeam(_team.Id).Length;
                return commanderCount >= maxArmyCount ? UtilityCalculation.ThrowAway : UtilityCalculation.Indifferent;
            });

            // While any commander of the team is not alive, recruiting is vetoed outright.
            Consider("Can revive dead wielder", input =>
            {
                var isDead = input.AdventureFacade.Commanders.GetForTeam(_team.Id).Any(c => !c.IsAlive);
                return isDead ? UtilityCalculation.ThrowAway : UtilityCalculation.Indifferent;
            });

            Consider("Too many wielders in region", input =>
            {
                // If no region is found for the entity, this rule does not veto.
                var data = input.MapEntityRegion.Get(_mapEntity);
                if (!data.FoundRegion)
                    return UtilityCalculation.Indifferent;
                
                var teamCommandersInRegion = data.Region.Data.Commanders.Count(x => x.Value.TeamId == _team.Id);
                // Guards the division below against zero when the team has no commanders in the
                // region.
                if (teamCommandersInRegion <= 0)
                    return UtilityCalculation.Indifferent;

                // Uses integer division of region tiles per own commander. For example, 350 tiles
                // and 2 commanders gives 175, which is under 200, so the option is thrown away;
                // with 1 commander it gives 350 and the rule stays indifferent.
                return data.Region.Tiles.Length / teamCommandersInRegion < 200 ? UtilityCalculation.ThrowAway : UtilityCalculation.Indifferent;
            });

            // Always scores at the highest level with weight 40. Rank rises to 80 when the team
            // has no commanders, and with exactly one commander the multiplier can become 1.5.
            Consider("Recruit wielder need", input =>
            {
                var wielderCount = input.AdventureFacade.Commanders.GetForTeam(_team.Id).Length;
                var calc = TakeCalculation(40);
                calc.Score = (float)AiUtilityScore.Always;
                if (wielderCount == 0)
                {
                    calc.Rank = 80;
                }
                else if (wielderCount == 1)
                {
                    // Walks the team's living commanders and treats each as nearby when it shares
                    // the entity's region or a safe region path to it is non-empty.
                    var region = input.Terrain.GetRegion(_mapEntity);
                    var hasMainCommander = false;
                    var hasMule = false;
                    var noOtherWielders = true;
                    foreach (var commander in input.AdventureFacade.Commanders.GetForTeam(_team.Id))
                    {
                        if (!commander.IsAlive)
                            continue;

                        var inRegion = false;
                        var otherRegion = input.Terrain.GetRegion(commander);
                        if (region.Id == otherRegion.Id)
                            inRegion = true;
                        else
                            inRegion = input.NearestSafeRegionPath.Get(commander, region, otherRegion, otherRegion.Tiles.First()).Path.Any();

                        if (inRegion)
                        {
                            noOtherWielders = false;
                            if (commander.Ai.Role.SelectedRole is AiRole.MainCommander or AiRole.Warrior)
                                hasMainCommander = true;
                            if (commander.Ai.Role.SelectedRole is AiRole.Mule)
                                hasMule = true;
                        }
                    }

                    // The multiplier rises in two cases. One is when no commander is nearby and
                    // the candidate lacks mule potential. The other is when a main commander or
                    // warrior is nearby, there is no mule, and the candidate has mule potential.
                    var def = input.WielderLookup.Get(_commanderReference);
                    if (noOtherWielders && !def.HasMulePotential())
                        calc.Multiplier = 1.5f;
                    else if(hasMainCommander && !hasMule && def.HasMulePotential())
                        calc.Multiplier = 1.5f;
                }
                
                return calc;
            });
            
            Consider("Has goodies to claim at location", input =>
            {
                var region = input.Terrain.GetRegion(_mapEntity);
                var gatherables = 0;
                // Counts gatherable candidates in the entity's region that are not guarded,
                // stopping once 10 are found.
                foreach (var (_, entityInRegion) in region.Data.Entities)
                {
                    if (input.IsGatherableCandidate(entityInRegion.Entity, _team) && !IsGuarded(input, entityInRegion.Entity))
                        gatherables++;
                    
                    if (gatherables >= 10)
                        break;
                }

                var calc = TakeCalculation(40);
                // Score is count / 10 with a floor of 0.1: 3 gatherables give 0.3, 0 gives 0.1,
                // and the cap of 10 gives 1.
                calc.Score = Mathf.Max(gatherables / 10f, 0.1f);
                return calc;
            });
            
            Consider("Army recruitment score at location", input =>
            {
                // Starts from the troops already stored at the entity and adds one for each
                // recruitment entry that is affordable.
                var storedTroopCount = input.AdventureFacade.MapEntities.GetStoredTroops(_mapEntity).Length;
                var budget = _budget.ResourcesAvailable(_team, BudgetPriority.ArmyRecruitment);
                if(input.AdventureFacade.MapEntities.Get(_mapEntity.Id).TryGetComponent<IRecruitmentPoolComponent>(out var recruitmentPool))
                {
                    foreach (var troop in recruitmentPool.AllEntries)
                    {
                        var amount  = input.ArmyRecruitment.AffordableAmountForPurchase(troop, budget, recruitmentPool, _team);
                        if (amount <= 0)
                            continue;
                        
                        // Buys at most one stack's size, then withdraws that cost so later entries
                        // are checked against the remaining budget.
                        var troopsToRecruit = Mathf.Min(troop.Size, amount);
                        var cost = input.AdventureFacade.Troops.GetTotalPurchaseCost(troop, recruitmentPool,
                            _team, troopsToRecruit);
                        budget.WithdrawCost(cost);
                        
                        storedTroopCount++;
                    }
                }

                var def = input.WielderLookup.Get(_commanderReference);
                var maxArmySize = 0;
                // Max army size is the level of the Recruitment skill; if several skills match,
                // the last one wins.
                foreach (var skill in def.Skills)
                {
                    if(skill.Skill != SkillTypes.Recruitment)
                        continue;

                    maxArmySize = skill.Level;
                }
                
                var calc = TakeCalculation(40);
                // Without a Recruitment skill the score is fixed at 0.1, which also avoids
                // dividing by zero below.
                if (maxArmySize == 0)
                {
                    calc.Score = 0.1f;
                    return calc;
                }
                
                // For example, 3 troops with Recruitment level 4 gives 0.75; the result is clamped
                // to 1 and floored at 0.1.
                calc.Score = Mathf.Max(Mathf.Clamp01((float) storedTroopCount / maxArmySize), 0.1f);
                return calc;
            });
        }
        
        /// <summary>
        /// Returns false for entities without an interactable component, and also as soon as an
        /// interaction point is empty or held by a partner commander. It returns true only when
        /// every point is occupied by a non-partner commander.
        /// </summary>
        private bool IsGuarded([NotNull] AdventureDecisionInput input, IMapEntity entity)
        {
            if (entity.TryGetComponent<IInteractableComponent>(out var interactableComponent))
            {
                foreach (var interactionPoint in interactableComponent.CalculatedInteractionPoints)
                {
                    var commander = input.AdventureFacade.Commanders.GetAtPoint(_team.Id, interactionPoint);
                    if (commander == null ||
                        input.AdventureFacade.Teams.IsInPartnership(commander.TeamId, _team.Id))
                        return false;
                }

                return true;
            }

            return false;
        }
        
        /// <summary>
        /// Only the action reference is cleared; team, commander and entity stay until the next
        /// Reinitialize.
        /// </summary>
        public override void Dispose()
        {
            _action = null;
        }

        public override string Name => $"Recruit {PrettyDebug(_commanderReference)} at {PrettyDebug(_mapEntity)}";
        public IDetails DebugDetails => new NormalisedScoreAiDebugDetails(Name, this);
        public override byte Icon => (byte)CommandPanelCategoryIcon.CommanderRecruit;
        /// <summary>
        /// Reads the stored team, so it is valid only after Reinitialize.
        /// </summary>
        public override int TeamId => _team.Id;
    }
}
