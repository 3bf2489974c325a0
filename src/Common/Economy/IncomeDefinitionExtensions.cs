/*
 * Turns income definitions into display data and text, and filters troop income by research.
 * GetIncomeDetails copies the resource income and resolves each troop reference through the
 * faction lookup. GetOccupiedIncomeText reads a claimable entity's income and bacteria rewards for
 * the claiming faction at the entity's level. It merges the resources by type into per-turn lines
 * and ends with the bacteria description. FilterByRequiredResearch builds a new definition that
 * keeps the resources and only those troop incomes whose research is all purchased.
 */
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Localization;

namespace SongsOfConquest.Common.Economy
{
    public static class IncomeDefinitionExtensions
    {
        public static IncomeDetails GetIncomeDetails(this IncomeDefinition income, IFactionLookup lookup)
        {
            // A field stays unassigned when its source array is null or empty.
            var incomeDetails = new IncomeDetails();

            if (income.Resources is not null && income.Resources.Length > 0)
            {
                incomeDetails.ResourceIncome = new List<Resource>(income.Resources);
            }

            if (income.Troops is not null && income.Troops.Length > 0)
            {
                incomeDetails.TroopIncome = new List<TroopIncomeDetails>();
                foreach (TroopIncome trooppIncome in income.Troops)
                {
                    incomeDetails.TroopIncome.Add(new TroopIncomeDetails()
                    {
                        Details = lookup.GetTroopDetails(
                            trooppIncome.Reference.FactionIndex,
                            trooppIncome.Reference.UnitIndex,
                            trooppIncome.Reference.Size,
                            trooppIncome.Reference.UpgradeType, -1
                        ),
                        RequiredResearch = trooppIncome.RequiredResearch
                    });
                }
            }
            return incomeDetails;
        }

        public static string GetOccupiedIncomeText(ILocalizationHandler localization, IMapEntity entity,
            int claimingFaction, IBacteriaLookup bacteriaLookup)
        {
            // The colored per-turn suffix is built once and appended to every resource line.
            string perTurnColorString = localization.GetText("Common/PerTurn").ToUpper().Color(FontManifest.Load().GetColor(FontColor.Prefab));

            var claimableComponent = entity.GetComponent<IClaimableComponent>();

            string output = "";

            // Get the reward to give this unit
            int entityLevel = entity.GetComponent<ILevelComponent>().Level;
            var reward = claimableComponent.GetIncomeReward(claimingFaction, entityLevel);
            var bacteriaReward = claimableComponent.GetBacteriaReward(claimingFaction, entityLevel);
            var bacteriaDesc = DetailUtilities.GetBacteriaDescription(bacteriaLookup.GetDetails(bacteriaReward.BacteriaType, bacteriaReward.DurationType, bacteriaReward.DurationLength, new BacteriaCasterInformation()
            {
                ScalingLevel = 1,

            }), localization);

            // Multiple entities can have the same resource type in their reward
            var resourceCompressed = new Dictionary<ResourceType, Resource>();
            // Merging gives one line per type: Gold 500 and Gold 250 become a single line of 750.
            foreach (Resource r in reward.Resources)
            {
                if (resourceCompressed.ContainsKey(r.Type))
                {
                    // The first Resource of each type is stored by reference, so later amounts are
                    // added into that same object, through its clamping Amount setter.
                    resourceCompressed[r.Type].Amount += r.Amount;
                }
                else
                {
                    resourceCompressed.Add(r.Type, r);
                }
            }

            // The flag puts a newline before every resource line except the first.
            bool first = false;
            foreach (var kvPair in resourceCompressed)
            {
                if (first) output += "\n";
                else first = true;
                Resource r = kvPair.Value;
                output += $"{r.ToLocalizedString(localization)}{perTurnColorString}";
            }
            // The bacteria description is always appended after a newline, even when there are no
            // resource lines.
            output += "\n" + bacteriaDesc;

            // Trailing newlines are removed first and then carriage returns, for example when the
            // bacteria description is empty.
            return output.TrimEnd('\n').TrimEnd('\r');
        }

        public static IncomeDefinition FilterByRequiredResearch(this IncomeDefinition incomeDef, List<ResearchTypes> purchasedResearch)
        {
            List<TroopIncome> incomes = new List<TroopIncome>();

            if (incomeDef.Troops is not null && incomeDef.Troops.Length > 0)
            {
                for (int i = 0; i < incomeDef.Troops.Length; i++)
                {
                    TroopIncome troopIncome = incomeDef.Troops[i];
                    // All returns true for an empty requirement list, so troops without
                    // requirements are always kept.
                    if (troopIncome.RequiredResearch.All(purchasedResearch.Contains))
                    {
                        incomes.Add(troopIncome);
                    }
                }
            }

            // Resources are passed through unchanged, so incomeDef.Resources must be non-null
            // here.
            return new IncomeDefinition(incomeDef.Resources.ToList(), incomes);
        }
    }
}
