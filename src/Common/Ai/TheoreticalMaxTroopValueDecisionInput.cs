/*
 * Computes, per commander id, an upper bound on the value of one troop stack the commander could
 * hold, cached and invalidated by the policies given to the constructor. The commander's faction
 * selects the purchasable units. Each unit is sized by the maximum troop size for that commander
 * and priced by the faction lookup.
 */
using System.Collections.Generic;
using System.Linq;
using Fennelia.Utilities;
using Fennelia.UtilityAI;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Common.Ai.Adventure.Calculator;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;
using Zenject;

namespace SongsOfConquest.Common.Ai
{
    public class TheoreticalMaxTroopValueDecisionInput : AbstractDecisionInputCache<int, TheoreticalMaxTroopValueDecisionInput.Data>
    {
        [Inject] private IFactionLookup _factionLookup;
        [Inject] private ICommonAdventureFacade _adventureFacade;
        
        public TheoreticalMaxTroopValueDecisionInput(List<IInvalidationPolicy<int>> keyPolicies, List<IInvalidationPolicy> policies) 
            : base(keyPolicies, policies) { }

        protected override Data Create(int commanderId)
        {
            var factionIndex = _adventureFacade.Commanders.Get(commanderId).TeamFactionIndex;
            
            var purchasableTroops = _factionLookup.GetPurchasableUnitsAsReferences(factionIndex);
            
            // Keeps the highest single unit value and doubles it: with stack values 120 and 300
            // the result is 600. Enumerable.Max throws InvalidOperationException if the faction
            // has no purchasable units.
            var maxTroopValue = purchasableTroops.Max(r =>
            {
                var size = _adventureFacade.GetMaxTroopSize(r, TroopParentType.Commander, commanderId);
                var value = _factionLookup.GetTroopValue(new TroopReference(r, size));
                return value;
            }) * 2; // Doubled so the theoretical maximum over-estimates rather than under-estimates.
            
            return new Data(maxTroopValue);
        }

        public class Data
        {
            /// <summary>
            /// Already doubled when stored; it is not the raw best stack value.
            /// </summary>
            public int MaxValue;
            
            public Data(int maxValue)
            {
                MaxValue = maxValue;
            }
        }
    }
}
