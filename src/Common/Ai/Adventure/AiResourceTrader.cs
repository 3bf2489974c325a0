/*
 * Trades resources for gold at marketplaces on behalf of AI teams. On each new turn, every living
 * AI team that owns a marketplace sells stock above each resource's keep amount. It then buys
 * shortfalls in small batches, using only gold above a fixed reserve. Other AI code can call
 * TryPurchaseMissingResources, which checks whether the non-gold parts of a cost can be bought
 * with the gold left after budget reservations and, unless dryRun is set, issues those purchases.
 * The number of owned marketplaces is used as the conversion-rate level. Every trade is sent to
 * the command processor as a withdraw request paired with an add request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fennelia.Networking.Commands;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using UnityEngine;
using Zenject;
using math = Unity.Mathematics.math;
using AddResourceCommand = SongsOfConquest.Common.Adventure.AddResourceCommand;

namespace SongsOfConquest.Common.Ai.Adventure
{
    [Serializable]
    public class AiResourceTrader : IAiResourceTrader, IInitializable, IDisposable
    {
        [Inject] private ICommonAdventureFacade _adventureFacade;
        [Inject] private ICommandProcessor _commandProcessor;

        [Inject] private IAiExpenses _expenses;
        [Inject] private IMarketplaceSystem _marketplace;
        [Inject] private PriorityBudget _budget;

        /// <summary>
        /// Scratch collections reused by BalanceResources. They are cleared at its start and at its
        /// end, so they hold nothing between calls.
        /// </summary>
        private Dictionary<ResourceType, int> _canSell = new Dictionary<ResourceType, int>();
        private List<(ResourceType Type, int Need)> _canBuy = new List<(ResourceType, int)>();


        public void Initialize()
        {
            _adventureFacade.Commands.OnNewTurn += HandleNewTurn;
        }

        public void Dispose()
        {
            _adventureFacade.Commands.OnNewTurn -= HandleNewTurn;
        }

        /// <summary>
        /// dryRun = true will give you a positive result if you can afford what you are trying to buy,
        /// but the way it will return positive does not guarantee the cost is withdrawn.
        /// </summary>
        public bool TryPurchaseMissingResources(ITeamState team, Cost cost, uint priority, bool dryRun)
        {
            // A team without a marketplace cannot trade at all, so the call fails before anything
            // is computed.
            if (!CanTrade(team)) return false;

            // Budget entries with a higher priority than the caller's are subtracted first, so
            // purchases cannot eat into those reservations.
            var resources = _budget.ResourcesAvailable(team, priority);
            int gold = resources.Gold.Amount;
            gold -= cost.GetAmount(ResourceType.Gold);
            // Example: 500 available gold and a cost with 300 gold leaves 200 to trade with. If
            // the gold part of the cost uses up all available gold, nothing can be bought.
            if (gold <= 0) return false;
            int allowedToSpend = gold;

            int conversionRateLevel = GetConversionRateLevel(team);
            // Two marketplaces give conversion level 2, so at most 4 units can be bought in total
            // across all missing resources.
            int maxTrades = conversionRateLevel * 2;

            int tradeCostCounter = 0;
            var resourcesToBuy = new Dictionary<ResourceType, int>();
            foreach (var costEntry in cost.CostEntries)
            {
                if (costEntry.Type == ResourceType.Gold) continue;

                int amount = resources.GetResource(costEntry.Type).Amount;
                int need = costEntry.Amount - amount;
                if (need <= 0) continue; // has enough already

                // The unit limit counts units across all entries. Exceeding it fails the whole
                // request rather than buying part of it.
                if (need + tradeCostCounter > maxTrades) return false;

                int goldCost = costEntry.Type.PurchaseConversion(conversionRateLevel) * need;
                // Each entry's gold cost is taken from the running allowance. The total across all
                // missing resources must therefore fit within the gold left after the cost's own
                // gold part.
                if (goldCost > allowedToSpend) return false;

                resourcesToBuy.Add(costEntry.Type, need);
                allowedToSpend -= goldCost;
                tradeCostCounter += need;
            }

            // If the team already holds every non-gold part of the cost, the method returns false,
            // because there is nothing to buy.
            if (!resourcesToBuy.Any()) return false;

            foreach (var pair in resourcesToBuy)
            {
                ResourceType resourceType = pair.Key;
                int amount = pair.Value;
                // Each purchase is limited by gold rather than by the running allowance; the loop
                // above has already checked that the sum fits. With dryRun set, BuyForGold only
                // computes the price and sends nothing. Purchases sent in earlier iterations are
                // not undone when a later one returns 0.
                int spentGold = BuyForGold(team, resourceType, gold, amount, conversionRateLevel, dryRun);
                if (spentGold == 0)
                {
                    UnityEngine.Debug.Log("Could not buy resource needed!");
                    return false;
                }
            }

            return true;
        }

        private void HandleNewTurn(OnNewTurnPayload payload)
        {
            var teamCount = payload.NewTurn.Teams.Count;
            var commonAdventure = _adventureFacade;
            for (var i = 0; i < teamCount; i++)
            {
                var teamId = payload.NewTurn.Teams[i].TeamId;
                var team = commonAdventure.Teams.Get(teamId);
                // Human players and dead teams are skipped. Living AI teams are balanced in the
                // order they appear in the turn payload.
                if (!team.IsAiPlayer() || !team.IsAlive) continue;

                TryToBalanceResources(team);
            }
        }

        private bool TryToBalanceResources(ITeamState team)
        {
            // Returns false only when the team owns no marketplace. Otherwise the balancing always
            // runs.
            if (!CanTrade(team)) return false;

            BalanceResources(team);

            return true;
        }
        
        /// <summary>
        /// Rudimentary resource decision and execution:
        /// Exotic resources, sell if income is high, and never go below AmpleAmount.
        /// Mundane resources, more thorough considerations needed 
        /// - are there things that need the resource?
        /// - if it has no value (so it cannot be used directly as budget) and there is no need for it,
        /// sell as much as possible to gain gold and allow spending not available through the budget
        /// </summary>
        private void BalanceResources(ITeamState team)
        {
            int conversionRateLevel = GetConversionRateLevel(team);

            if (conversionRateLevel == 0)
            {
                UnityEngine.Debug.LogWarning(
                    $"AI team (Id: {team.Id}) tried to balance resources but has no marketplaces");
                return;
            }

            _canSell.Clear();
            _canBuy.Clear();

            var resourcesAvailableToSpend = _budget.ResourcesAvailable(team);
            // Only gold above the 20000 reserve may be spent on buying. Example: 23500 gold left
            // after budget reservations gives a spending limit of 3500, and 15000 gives 0.
            int goldReserve = 20000;
            int goldSpendingConstraint = math.max(0, resourcesAvailableToSpend.Gold.Amount - goldReserve);
            const int goldSpendingStep = 1000;
            foreach (var resourceType in Enum.GetValues(typeof(ResourceType)).Cast<ResourceType>())
            {
                // Enum.GetValues returns every declared value, and gold is the currency, so it is
                // neither sold nor bought here.
                if (resourceType == ResourceType.Gold || !Enum.IsDefined(typeof(ResourceType), resourceType)) continue;

                // Uses the team's full stock, not the budget-adjusted view, minus the resource's
                // keep amount. Zero or negative results mean nothing to sell.
                int amountToSell = GetSellableAmount(team, resourceType);
                if (amountToSell > 0)
                {
                    _canSell.Add(resourceType, amountToSell);
                }

                // Without spendable gold, the sell list is still built, but no purchase needs are
                // computed.
                if (goldSpendingConstraint == 0) continue;
                
                // Will not handle buying exotic resources since it is not suitable, as they are quite scarce
                int have = team.Resources.GetResource(resourceType).Amount;
                int income = _adventureFacade.Teams.GetIncome(team.Id, resourceType).Amount;
                int stockpileAmount = resourceType.StockpileAmount();
                int availableGoldProtectingMora = math.min(stockpileAmount, goldSpendingConstraint / goldSpendingStep);
                // The target is the smaller of the resource's stockpile amount and one unit per
                // 1000 spendable gold, reduced by current stock and four turns of income. Example:
                // a limit of 3500 gives 3, stockpile 10 gives a target of 3, and 1 in stock with
                // no income gives a need of 2. With an income of 1 the result is -2, so the
                // resource is skipped.
                int needGiven = availableGoldProtectingMora - have - income * 4;

                if (needGiven <= 0) continue;

                _canBuy.Add((resourceType, needGiven));
            }

            // Sell first to gain gold and know how much we can spend
            foreach (var pair in _canSell)
            {
                // Every resource that has a sellable surplus is sold in full, at the current
                // conversion level.
                SellForGold(team, pair.Key, pair.Value, conversionRateLevel);
            }

            if (_canBuy.Count > 0)
            {
                // continue until we run out of budget
                bool boughtSomething;
                // Purchases rotate over all needed resources, buying at most 4 units of each per
                // pass, so the gold is spread across resources rather than spent on the first one.
                do
                {
                    boughtSomething = false;
                    for (var i = 0; i < _canBuy.Count; i++)
                    {
                        var tuple = _canBuy[i];
                        var resourceType = tuple.Type;
                        int need = tuple.Need;
                        int buyThisRound = math.min(need, 4);
                        int goldSpent = BuyForGold(team, resourceType, goldSpendingConstraint, buyThisRound,
                            conversionRateLevel);
                        // The remaining need drops by the requested batch size, even when
                        // BuyForGold could afford fewer units.
                        int remainingNeed = math.max(0, need - buyThisRound);
                        _canBuy[i] = (resourceType, remainingNeed);
                        
                        goldSpendingConstraint -= goldSpent;
                        // Another pass runs only if some resource got a purchase this pass, still
                        // needs more, and gold remains. Example: a need of 6 takes 4 in the first
                        // pass and 2 in the second. It then stops requesting another pass.
                        if (goldSpent > 0 && remainingNeed > 0 && goldSpendingConstraint > 0)
                        {
                            boughtSomething = true;
                        }
                    }
                } while (boughtSomething);
            }
            
            // Clean up
            _canSell.Clear();
            _canBuy.Clear();
        }

        /// <summary>
        /// The count of owned marketplaces is used directly as the conversion-rate level passed to
        /// the purchase and sell price lookups.
        /// </summary>
        private int GetConversionRateLevel(ITeamState team)
        {
            return _marketplace.GetOwnedMarketPlaces(team.Id);
        }

        private int GetSellableAmount(ITeamState team, ResourceType resource)
        {
            var amount = team.Resources.GetResource(resource).Amount;
            return amount - resource.KeepAmount();
        }

        private bool HasReachedSellThreshold(ITeamState team, ResourceType resource)
        {
            var amount = team.Resources.GetResource(resource).Amount;
            bool isLowIncome = _adventureFacade.Teams.GetIncome(team.Id, resource).Amount >= IncomeThreshold(resource);

            return isLowIncome && amount > KeepAmount(resource);
        }

        private bool HasReachedBuyThresold(ITeamState team, ResourceType resource)
        {
            var amount = team.Resources.GetResource(resource).Amount;
            bool isLowIncome = _adventureFacade.Teams.GetIncome(team.Id, resource).Amount < IncomeThreshold(resource);

            return isLowIncome && amount < KeepAmount(resource);
        }

        private int IncomeThreshold(ResourceType resource)
        {
            return resource.ModerateIncome();
        }

        private int KeepAmount(ResourceType resource)
        {
            return resource.IsExotic() ? resource.AmpleAmount() : resource.ModerateAmount();
        }

        private bool Need(ITeamState team, ResourceType resource, out int amount)
        {
            int expense = _expenses.GetExpense(team, resource, AiExpenseType.Recurring) +
                          _expenses.GetExpense(team, resource, AiExpenseType.NonRecurring);
            int have = team.Resources.GetResource(resource).Amount;
            int keep = resource.ModerateAmount();
            amount = Mathf.Max(expense - have, keep - have);
            return amount > 0;
        }

        private int BuyForGold(ITeamState team, ResourceType resource, int allowedToSpend, int maxAmount,
            int conversionLevel = 1, bool dryRun = false)
        {
            // Units bought are the smaller of maxAmount and the whole number of units the gold
            // allows. Example: 250 gold at a price of 100 with a maximum of 4 buys 2 units for
            // 200.
            int affordable = Mathf.Min(maxAmount, Mathf.FloorToInt((float)allowedToSpend /
                resource.PurchaseConversion(conversionLevel)));
            int goldCost = affordable * resource.PurchaseConversion(conversionLevel);
            // When nothing is affordable, the computed cost is returned and no request is sent.
            // Callers treat 0 as a failed purchase.
            if (affordable <= 0 || goldCost <= 0) return goldCost;

            if (dryRun) return goldCost;

            // Gold is withdrawn as a trading expense, and the bought units are then added with the
            // sales origin.
            _commandProcessor.SendRequest(new WithdrawResourceCommand.Request(team.Id, 
                ResourceType.Gold, goldCost, WithdrawResourceCommand.ExpenseType.Trading));
            _commandProcessor.SendRequest(new AddResourceCommand.Request(team.Id, resource, 
                affordable, ResourceOrigin.Sales));
            return goldCost;
        }

        private int SellForGold(ITeamState team, ResourceType resource, int amount, int conversionLevel = 1)
        {
            // Earnings are the sell price at this conversion level times the amount. When that is
            // not positive, nothing is sent.
            int goldEarned = resource.SellConversion(conversionLevel) * amount;
            if (goldEarned <= 0) return goldEarned;
            
            // The sold units are withdrawn as a trading expense and the gold is added with the
            // sales origin, mirroring BuyForGold in the opposite direction.
            _commandProcessor.SendRequest(new WithdrawResourceCommand.Request(team.Id,
                resource, amount, WithdrawResourceCommand.ExpenseType.Trading));
            _commandProcessor.SendRequest(new AddResourceCommand.Request(team.Id, ResourceType.Gold,
                goldEarned, ResourceOrigin.Sales));
            return goldEarned;
        }
        
        private bool CanTrade(ITeamState team)
        {
            return _marketplace.GetOwnedMarketPlaces(team.Id) != 0;
        }
    }
}
