/*
 * Lets an AI owner spend its team's resources on troops at a map entity that has a recruitment
 * pool. Reinitialize finds the team through the entity's claimable component and takes a wallet
 * from the team's resources. It then fills three pooled actions in a fixed order: upgrades,
 * top-ups and purchases for empty slots. The same wallet passes through all three budget checks,
 * so spending approved in an earlier step can limit the later ones. The single consideration keeps
 * the option only when an enemy commander is in the entity's region, and Execute runs whichever of
 * the three actions can execute.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Fennelia.Utilities;
using Fennelia.UtilityAI;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Ai.Adventure.Options
{
    public class MapEntityArmyRecruitmentOption : PoolableAdventureOption, IReinitializable<IMapEntity>, IAiOptionDebugDetails
    {
        [Inject] 
        private readonly ICommonAdventureFacade _adventureFacade;
        
        [Inject]
        private readonly ArmyRecruitmentDecisionInput _armyRecruitmentDecisionInput;
        
        [Inject] 
        private readonly AdventureDecisionInput _decisionInput;
        
        /// <summary>
        /// Budget that approves each cost against the team and the wallet passed in.
        /// </summary>
        [Inject]
        private PriorityBudget _budget;
        
        /// <summary>
        /// Each of these three stays null when its populate step returns early because it has no
        /// candidates, and the Can* properties below then read false.
        /// </summary>
        private AiUpgradeTroopsAction _upgradeAction;
        private AiBuyTopUpTroopsAction _buyBuyTopUpAction;
        private AiBuyTroopsAction _buyAction;
        
        private IMapEntity _mapEntity;
        private ITeamState _team;

        public override int InitialPoolCount => 8;

        /// <summary>
        /// True if at least one of the three pooled actions exists and can execute.
        /// </summary>
        public override bool CanExecute => CanUpgrade || CanBuyTopUp || CanBuyToEmptySlot;
        
        private bool CanUpgrade => _upgradeAction?.CanExecute ?? false;

        private bool CanBuyTopUp => _buyBuyTopUpAction?.CanExecute ?? false;

        private bool CanBuyToEmptySlot => _buyAction?.CanExecute ?? false;

        /// <summary>
        /// Requires an IClaimableComponent on the entity, because GetComponent is dereferenced
        /// directly. The three populate calls share currentWallet, so their order decides which
        /// purchases get money first.
        /// </summary>
        public void Reinitialize(IMapEntity mapEntity)
        {
            _mapEntity = mapEntity;

            var teamId = _mapEntity.GetComponent<IClaimableComponent>().TeamId;
            _team = _adventureFacade.Teams.Get(teamId);

            var currentWallet = _team.Resources.Copy();
            // The entity is looked up again by Id through the facade, and that copy is the one
            // checked for a recruitment pool.
            if (_adventureFacade.MapEntities.Get(_mapEntity.Id).TryGetComponent(out IRecruitmentPoolComponent recruitmentPool))
            {
                PopulateTroopsToUpgrade(currentWallet, recruitmentPool);
                PopulateTroopsToBuyForTopUp(currentWallet, recruitmentPool);
                PopulateTroopsToBuyForEmptySlot(currentWallet, recruitmentPool);
            }
            else
            {
                // With no pool, all three actions stay null, so CanExecute is false and Execute
                // does nothing.
                UnityEngine.Debug.LogError("Could not initialize " + GetType().Name + " since it did not contain a IRecruitmentPoolComponent");
            }
        }

        /// <summary>
        /// Upgrades are checked in enumeration order, so when money runs short the earlier troops
        /// are kept. An action is still taken and given the list even if no troop passed the
        /// budget.
        /// </summary>
        private void PopulateTroopsToUpgrade(ITeamResourcesState currentWallet, IRecruitmentPoolComponent recruitmentPool)
        {
            var decisionData = _armyRecruitmentDecisionInput.Get(_mapEntity, _mapEntity);
            
            var troopsToUpgrade = decisionData.UpgradableTroops;
            if (!troopsToUpgrade.Any())
            {
                return;
            }

            var canAffordTroops = new List<ITroopState>();
            foreach (var troop in troopsToUpgrade)
            {
                // Prices the next upgrade tier: a troop at upgrade type 0 is costed at type 1.
                var cost = _adventureFacade.Troops.GetTotalUpgradeCost(troop.Reference.UpgradeType + 1, troop, recruitmentPool, _team);
                if (_budget.CheckCanSpendAndThenUpdateWallet(_team, currentWallet, cost))
                {
                    canAffordTroops.Add(troop);
                }
            }

            _upgradeAction = AiPool.Action.Take<AiUpgradeTroopsAction>();
            _upgradeAction.Reinitialize(_team, _mapEntity, canAffordTroops);
        }

        /// <summary>
        /// For each troop, finds the largest count from Size down to 1 that the budget accepts and
        /// records a reference with that count. For example, with Size 5 and funds for 3, counts 5
        /// and 4 fail, 3 passes and the loop stops. A troop with Size 0 adds nothing.
        /// </summary>
        private void PopulateTroopsToBuyForTopUp(ITeamResourcesState currentWallet, IRecruitmentPoolComponent recruitmentPool)
        {
            var decisionData = _armyRecruitmentDecisionInput.Get(_mapEntity, _mapEntity);
            
            var troopsToTopUp = decisionData.TroopsToTopUpThroughPurchase;
            if (!troopsToTopUp.Any())
            {
                return;
            }
            
            var canAffordTroops = new List<TroopReference>();
            foreach (var troop in troopsToTopUp)
            {
                for (var i = troop.Size; i > 0; i--)
                {
                    var cost = _adventureFacade.Troops.GetTotalPurchaseCost(troop, recruitmentPool, _team, i);
                    if (_budget.CheckCanSpendAndThenUpdateWallet(_team, currentWallet, cost))
                    {
                        // Same faction, unit and upgrade type as the suggestion, but with the
                        // affordable count i instead of the full size.
                        canAffordTroops.Add(new TroopReference(troop.FactionIndex, troop.UnitIndex, i, troop.UpgradeType));
                        break;
                    }
                }
            }
            
            _buyBuyTopUpAction = AiPool.Action.Take<AiBuyTopUpTroopsAction>();
            _buyBuyTopUpAction.Reinitialize(_mapEntity, _mapEntity.Id, TroopParentType.MapEntity, canAffordTroops);
        }

        /// <summary>
        /// First tries the whole batch in one budget check. Only if that fails are troops checked
        /// one by one, keeping each one that still fits.
        /// </summary>
        private void PopulateTroopsToBuyForEmptySlot(ITeamResourcesState currentWallet, IRecruitmentPoolComponent recruitmentPool)
        {
            var decisionData = _armyRecruitmentDecisionInput.Get(_mapEntity, _mapEntity);
            
            var troopsToBuy = decisionData.TroopsToBuy;
            if (!troopsToBuy.Any())
            {
                return;
            }

            var canAffordTroops = new List<TroopReference>();
            if (_budget.CheckCanSpendAndThenUpdateWallet(_team, currentWallet, _adventureFacade.Troops.GetTotalPurchaseCost(troopsToBuy.ToArray(), recruitmentPool, _team)))
            {
                // The batch passed, so every suggested troop is bought at once.
                canAffordTroops = troopsToBuy.ToList();
            }
            else
            {
                foreach (var troop in troopsToBuy)
                {
                    var cost = _adventureFacade.Troops.GetTotalPurchaseCost(troop, recruitmentPool, _team);
                    if (_budget.CheckCanSpendAndThenUpdateWallet(_team, currentWallet, cost))
                    {
                        canAffordTroops.Add(troop);
                    }
                }
            }

            _buyAction = AiPool.Action.Take<AiBuyTroopsAction>();
            _buyAction.Reinitialize(_mapEntity, _mapEntity.Id, TroopParentType.MapEntity, canAffordTroops);
        }
        
        /// <summary>
        /// Scores Always as soon as one non-empty commander from an enemy team stands in the
        /// entity's region, and throws the option away otherwise.
        /// </summary>
        protected override void InitConsiderations()
        {
            Consider(
                "Buy if there's threat in this entity's region",
                (input) =>
                {
                    var regionCommanders = input.Terrain.GetRegion(_mapEntity).Data.Commanders;
                    foreach (var keyValuePair in regionCommanders)
                    {
                        var commander = keyValuePair.Value;
                        // Empty commander slots do not count as a threat.
                        if (commander.GetIsEmpty())
                        {
                            continue;
                        }

                        if (!input.AreEnemyTeams(_team, input.AdventureFacade.Teams.Get(commander.TeamId)))
                        {
                            continue;
                        }
                        
                        var calculation = TakeCalculation();
                        calculation.Score = (float)AiUtilityScore.Always;
                        return calculation;
                    }
                    
                    return UtilityCalculation.ThrowAway;
                });
        }
        
        /// <summary>
        /// Runs the actions in the same order they were populated. Each call is guarded, because an
        /// action may be null or unable to run. The result is precompleted, so all work happens
        /// synchronously.
        /// </summary>
        public override Async Execute()
        {
            if (CanUpgrade)
            {
                _upgradeAction.Execute();
            }

            if (CanBuyTopUp)
            {
                _buyBuyTopUpAction.Execute();
            }
            
            if (CanBuyToEmptySlot)
            {
                _buyAction.Execute();
            }
            
            return Async.MakePrecompleted();
        }

        /// <summary>
        /// Clears the entity, team and action references after the base reset, so a pooled instance
        /// carries nothing into its next Reinitialize.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            _mapEntity = null;
            _team = null;
            _upgradeAction = null;
            _buyBuyTopUpAction = null;
            _buyAction = null;
        }

        public override string Name => "Recruit an army for map entity (" + PrettyDebug(_mapEntity) + ")";
        
        public IDetails DebugDetails => new Debug.NormalisedScoreAiDebugDetails(Name, this);

        public override byte Icon => AiDebuggerIcon.wielderArmyRecruit;

        /// <summary>
        /// Reads the owning team through the facade by entity Id rather than using the cached
        /// _team.
        /// </summary>
        public override int TeamId => _adventureFacade.MapEntities.GetOwningTeamId(_mapEntity.Id);

        public override Vector2Int? Position => _mapEntity.Position;
    }
}
