/*
 * Gathers, for one town map entity, the troop figures the AI needs to judge recruiting there.
 * Create sums the troop income of the town's child entities and fetches the owning team's troop
 * income, the town's recruitment pool entries and the troops stashed in the town. It prices each
 * of these groups through the faction lookup. All eight figures are returned together in an
 * immutable Data object.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Fennelia.Utilities;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;
using Zenject;

namespace SongsOfConquest.Common.Ai
{
    public class
        MapEntityRecruitableTroopsDecisionInput : AbstractDecisionInputCache<int, MapEntityRecruitableTroopsDecisionInput.Data>
    {
        public class Data
        {
            /// <summary>
            /// This is a lazy LINQ query over a dictionary built in Create. It runs again on each
            /// enumeration, but the dictionary is not changed after Create returns.
            /// </summary>
            public readonly IEnumerable<TroopReference> TownProduction;
            public readonly IEnumerable<TroopReference> TeamProduction;

            public readonly int TownProductionGoldValue;
            public readonly int TeamProductionGoldValue;

            public readonly TroopReference[] UnpurchasedTroops;
            public readonly int UnpurchasedArmyValue;

            public readonly ITroopState[] StashedTroops;
            public readonly int StashedTroopsArmyValue;
            
            public Data(
                IEnumerable<TroopReference> townProduction,
                IEnumerable<TroopReference> teamProduction,
                int townProductionGoldValue,
                int teamProductionGoldValue,
                TroopReference[] unpurchasedTroops,
                int unpurchasedArmyValue,
                ITroopState[] stashedTroops,
                int stashedTroopsArmyValue)
            {
                TownProduction = townProduction;
                TeamProduction = teamProduction;
                TownProductionGoldValue = townProductionGoldValue;
                TeamProductionGoldValue = teamProductionGoldValue;
                UnpurchasedTroops = unpurchasedTroops;
                UnpurchasedArmyValue = unpurchasedArmyValue;
                StashedTroops = stashedTroops;
                StashedTroopsArmyValue = stashedTroopsArmyValue;
            }
        }
        
        [Inject] private IFactionLookup _factionLookup;
        
        public MapEntityRecruitableTroopsDecisionInput([NotNull] List<IInvalidationPolicy<int>> keyPolicies, List<IInvalidationPolicy> policies) : base(keyPolicies, policies) { }
        
        protected override Data Create(int mapEntityId)
        {
            var townEntity = AdventureFacade.MapEntities.Get(mapEntityId);
            // The owning team comes from the town's claim component, so the team production below
            // is read for whichever team holds the claim.
            var townTeamId = townEntity.GetComponent<IClaimableComponent>().ClaimedTeamId;            
            // The town component is cast to the general pool interface. If the component does not
            // implement that interface, this line throws InvalidCastException.
            var townRecruitmentPool = (IRecruitmentPoolComponent)townEntity.GetComponent<ITownRecruitmentPoolComponent>();
            
            var teamProduction = AdventureFacade.Teams.GetTroopIncome(townTeamId);
            
            // Only children that carry an income generator add to the town pool; all other
            // children are skipped.
            var allIncomes = AdventureFacade.MapEntities.GetChildEntities(townEntity.Id);
            Dictionary<TroopReference, int> townPool = new();
            foreach (var mapEntity in allIncomes)
            {
                if (!mapEntity.TryGetComponent(out IIncomeGeneratorComponent component))
                {
                    continue;
                }

                var income = component.GetCurrentIncome();
                foreach (var troop in income.Troops)
                {
                    // TryGetValue leaves existingSize at 0 for a new troop, so sizes add up per
                    // reference. For example, two children that each yield 5 of the same troop
                    // give 10.
                    townPool.TryGetValue(troop.Reference, out var existingSize);
                    townPool[troop.Reference] = existingSize + troop.Reference.Size;
                }
            }

            // Each summed entry becomes a TroopReference that carries the total size.
            var townPoolAsEnumeration = townPool.Select((keyValuePair) => new TroopReference(keyValuePair.Key, keyValuePair.Value));
            // The gold value is the sum of each troop's normalized base cost, so an empty pool
            // sums to 0.
            var townProductionValue = townPoolAsEnumeration.Sum(tr => _factionLookup.GetBaseTroopCost(tr).GetNormalizedValue());
            var teamProductionValue = teamProduction.Sum(tr => _factionLookup.GetBaseTroopCost(tr).GetNormalizedValue());
            
            var currentPurchases = townRecruitmentPool.AllEntries;
            // Pool entries already on offer are priced with the faction's troop value instead of
            // the base cost.
            var currentPurchasesValue = currentPurchases.Sum(entry => _factionLookup.GetTroopValue(entry));
            
            // Troops that have joined an army and are currently stashed in the map entity
            var stashedTroops = AdventureFacade.Troops.GetForMapEntity(townEntity.Id).ToArray();
            // Stashed troops are priced by their reference and their current stack size from
            // stats.
            var stashedTroopValue = stashedTroops.Sum(entry => _factionLookup.GetTroopValue(entry.Reference, entry.Stats.Size));
            
            return new Data(townPoolAsEnumeration, teamProduction, townProductionValue, teamProductionValue, 
                currentPurchases, currentPurchasesValue, stashedTroops, stashedTroopValue);
        }
    }
}
