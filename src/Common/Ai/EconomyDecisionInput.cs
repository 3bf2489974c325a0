/*
 * Builds, for each team id, the economic picture the AI decides on. That is the team's resources
 * and budget, the total income per resource type, and two need scores per resource type, one for
 * the wallet and one for income. Income is summed across all of the team's income entries. The
 * scores come from two pooled calculators that are reused for each resource type.
 */
using System;
using System.Collections.Generic;
using Fennelia.Utilities;
using Fennelia.UtilityAI;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Ai.Adventure.Calculator;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Ai
{
    public class EconomyDecisionInput : AbstractDecisionInputCache<int, EconomyDecisionInput.Data>
    {
        public class Data
        {
            public readonly ITeamResourcesState Resources;
            public readonly AiBudget Budget;
            public readonly Dictionary<ResourceType, int> Income;
            public readonly Dictionary<ResourceType, AiUtilityScore> WalletNeed;
            public readonly Dictionary<ResourceType, AiUtilityScore> IncomeNeed;

            public Data(ITeamResourcesState resources, AiBudget budget, Dictionary<ResourceType, int> income, Dictionary<ResourceType, AiUtilityScore> walletNeed, Dictionary<ResourceType, AiUtilityScore> incomeNeed)
            {
                Resources = resources;
                Budget = budget;
                Income = income;
                WalletNeed = walletNeed;
                IncomeNeed = incomeNeed;
            }
        }

        public EconomyDecisionInput(List<IInvalidationPolicy<int>> keyPolicies, List<IInvalidationPolicy> policies) : base(keyPolicies, policies)
        {
        }

        protected override Data Create(int teamId)
        {
            ITeamState team = AdventureFacade.Teams.Get(teamId);
            ITeamResourcesState teamResources = team.Resources;

            var income = new Dictionary<ResourceType, int>();
            var walletNeed = new Dictionary<ResourceType, AiUtilityScore>();
            var incomeNeed = new Dictionary<ResourceType, AiUtilityScore>();

            foreach (IncomeRegistryEntry incomeEntry in AdventureFacade.Teams.GetAllIncomeEntries(team.Id))
            {
                foreach (Resource resource in incomeEntry.Income.Resources)
                {
                    // TryGetValue leaves amountSoFar at 0 for a type not seen yet. Example:
                    // entries giving 5 and 3 of one resource add up to 8. A type with no income
                    // never gets a key.
                    income.TryGetValue(resource.Type, out int amountSoFar);
                    income[resource.Type] = amountSoFar + resource.Amount;
                }
            }

            // Both calculators are taken once and reset for each resource with Reinitialize. Each
            // pass must call Reinitialize before Calculate, and must read NeedScore before the
            // next resource's run.
            var walletResourceCalc = AiPool.Calculator.Take<WalletNeedCalculator>();
            var incomeResourceCalc = AiPool.Calculator.Take<IncomeNeedCalculator>();

            // Every ResourceType value gets a wallet score and an income score, unlike Income,
            // which holds only the types that appear in an entry.
            foreach (ResourceType resource in (ResourceType[])Enum.GetValues(typeof(ResourceType)))
            {
                walletResourceCalc.Reinitialize(team, resource);
                walletResourceCalc.Calculate();

                incomeResourceCalc.Reinitialize(team, resource);
                incomeResourceCalc.Calculate();

                walletNeed[resource] = walletResourceCalc.NeedScore;
                incomeNeed[resource] = incomeResourceCalc.NeedScore;
            }

            return new Data(teamResources, team.Ai.Budget, income, walletNeed, incomeNeed);
        }
    }
}
