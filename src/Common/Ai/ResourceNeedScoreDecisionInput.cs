/*
 * Builds, per team id, a cached table of income need scores with one entry for each ResourceType
 * value, used as a utility AI decision input. The constructor hands the base cache keyed team
 * policies and whole-cache policies. Create is the override that produces the Data for one team.
 */
using System.Collections.Generic;
using System.Linq;
using Fennelia.Utilities;
using Fennelia.UtilityAI;
using SongsOfConquest.Common.Ai.Adventure.Calculator;
using SongsOfConquest.Common.Economy;
using Zenject;

namespace SongsOfConquest.Common.Ai
{
    public class ResourceNeedScoreDecisionInput : AbstractDecisionInputCache<int, ResourceNeedScoreDecisionInput.Data>
    {
        public ResourceNeedScoreDecisionInput(List<IInvalidationPolicy<int>> keyPolicies, List<IInvalidationPolicy> policies)
            : base(keyPolicies, policies) { }

        protected override Data Create(int teamId)
        {
            var teamState = AdventureFacade.Teams.Get(teamId);

            // Use individual team entries because if you build the same building in multiple regions, there will be 2 Income Entries even if they are identical
            var teamIncome = new Dictionary<ResourceType, int>();

            foreach (var incomeEntry in AdventureFacade.Teams.GetAllIncomeEntries(teamState.Id))
            {
                foreach (var resource in incomeEntry.Income.Resources)
                {
                    teamIncome.TryGetValue(resource.Type, out var existingAmount);
                    teamIncome[resource.Type] = existingAmount + resource.Amount;
                }
            }


            var needScores = new Dictionary<ResourceType, AiUtilityScore>();
            // One pooled IncomeNeedCalculator is reused for every resource type. Each pass must
            // call Reinitialize with the team and type, then Calculate, before NeedScore is read;
            // otherwise the score read would still be the previous type's.
            var calculator = AiPool.Calculator.Take<IncomeNeedCalculator>();

            // Enum.GetValues covers every declared ResourceType, so the resulting table has a
            // score for each type.
            foreach (var resourceType in (ResourceType[]) System.Enum.GetValues(typeof(ResourceType)))
            {
                calculator.Reinitialize(teamState, resourceType);
                calculator.Calculate();
                needScores[resourceType] = calculator.NeedScore;
            }

            return new Data(needScores);
        }

        /// <summary>
        /// Holds the score table by a readonly reference. The dictionary itself is shared with the
        /// caller, not copied.
        /// </summary>
        public class Data
        {
            public readonly Dictionary<ResourceType, AiUtilityScore> IncomeNeedScore;

            public Data(Dictionary<ResourceType, AiUtilityScore> incomeNeedScore)
            {
                IncomeNeedScore = incomeNeedScore;
            }
        }
    }
}
