/*
 * Describes what a map object yields each turn: resources and troops added to the pool. Draw lays
 * these out as titled sections on an IDetailsDrawer, while GetIncomeString returns the same data
 * as one coloured string that GetBacteriaDescription uses for income entries. Extract only
 * switches the resource title between two keys. One specific super-upgraded troop, matched by
 * faction and unit index, is pulled out of the troop list in Draw and shown after it in a section
 * of its own.
 */
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.Client.UI;
using System.Collections.Generic;
using SongsOfConquest.Common;

namespace SongsOfConquest.Common.Details
{
    public class IncomeDetails : IDetails
    {
        /// <summary>
        /// Together with SuperUpgraded, these indices pick the one troop that Draw moves to its own
        /// section.
        /// </summary>
        private const int FallenHostFactionIndex = 4;
        private const int FallenHostUnitIndex = 7;

        public bool Extract;
        public List<Resource> ResourceIncome;
        public List<TroopIncomeDetails> TroopIncome;

        public DetailsFrame Frame => DetailsFrame.Primary;

        public bool IsSecondary { get; set; }

        /// <summary>
        /// True when either list has entries; null lists count as empty.
        /// </summary>
        public bool HasIncome => (ResourceIncome != null && ResourceIncome.Count > 0) || (TroopIncome != null && TroopIncome.Count > 0);

        public void Draw(IDetailsDrawer drawer, ILocalizationHandler loc)
        {
            if (ResourceIncome != null && ResourceIncome.Count > 0)
            {
                drawer.AddTextLeftRight(loc.GetText(Extract ? "Common/Details/ExtractResources" : "Common/Details/GeneratesResources"),string.Empty);

                drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.Large);
                foreach (var item in ResourceIncome)
                {
                    // The plus sign is always added and stays uncoloured; only the amount text is
                    // grey.
                    string text = "+" + item.ToLocalizedString(loc, false, true).Color(FontManifest.Load().GetColor(FontColor.GreyText));
                    drawer.AddEntry(drawer.GetResourceIcon((int)item.Type, false), text, string.Empty, false);
                }
                drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.VeryLarge);
            }

            TroopIncomeDetails superUpgradedTroop = null;

            if (TroopIncome != null && TroopIncome.Count > 0)
            {
                drawer.AddTextLeftRight(loc.GetText("Common/Details/AddsToPool"), string.Empty);

                drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.Large);
                foreach (var item in TroopIncome)
                {
                    // When several entries match, only the last one is kept for the extra section.
                    if (item.Details.Reference.FactionIndex == FallenHostFactionIndex &&
                        item.Details.Reference.UnitIndex == FallenHostUnitIndex &&
                        item.Details.Reference.UpgradeType == TroopUpgradeType.SuperUpgraded)
                    {
                        // skip it
                        superUpgradedTroop = item;
                        continue;
                    }

                    // Non-positive amounts are left out of the drawn list, whereas GetIncomeString
                    // shows them.
                    if (item.Details.Description.Amount <= 0)
                    {
                        continue;
                    }

                    var perTurn = loc.GetText("Common/PerTurn").Color(FontManifest.Load().GetColor(FontColor.IconEndOfTurnPurple));
                    // Example: amount 3 gives "+3 name" in grey with the 3 in bold, followed by
                    // the purple per-turn text.
                    string text = ("+" + item.Details.Description.Amount.ToString().Bold() + " " + loc.GetText(item.Details.Description.NameKey)).Color(FontManifest.Load().GetColor(FontColor.GreyText)) + perTurn;

                    drawer.AddEntry(item.Details.Description.Icon, text, string.Empty, false);
                }
                drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.VeryLarge);
            }

            // The special troop is shown by name and icon only, without its amount.
            if (superUpgradedTroop != null)
            {
                drawer.AddTextLeftRight(loc.GetText("Common/Details/NewTroopUpgradeTitle"), string.Empty);

                drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.Large);
                var text = loc.GetText(superUpgradedTroop.Details.Description.NameKey).Color(FontManifest.Load().GetColor(FontColor.GreyText));

                drawer.AddEntry(superUpgradedTroop.Details.Description.Icon, text, string.Empty, false);
                drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.VeryLarge);
            }
        }
        public string GetIncomeString(ILocalizationHandler loc)
        {
            string description = string.Empty;
            var fontInfo = FontManifest.Load();
            if (ResourceIncome != null && ResourceIncome.Count > 0)
            {
                description += loc.GetText(Extract ? "Common/Details/ExtractResources" : "Common/Details/GeneratesResources");
                foreach (var item in ResourceIncome)
                {
                    // Each resource is preceded by a space, so the resources follow the title on
                    // the same line.
                    description += " ";
                    if (item.Amount > 0)
                    {
                        description += "+".Color(fontInfo.GetColor(FontColor.GreyText));
                    }
                    // Negative amounts get no plus and use the tomato colour; zero counts as
                    // non-negative and stays grey but gets no plus.
                    description += item.ToLocalizedString(loc, false, true).Color(fontInfo.GetColor(item.Amount >= 0 ? FontColor.GreyText:FontColor.IconLightTomato));
                }
            }

            if (TroopIncome != null && TroopIncome.Count > 0)
            {
                description += loc.GetText("Common/Details/AddsToPool") +" ";
                foreach (var item in TroopIncome)
                {
                    var perTurn = loc.GetText("Common/PerTurn").Color(fontInfo.GetColor(FontColor.IconEndOfTurnPurple));
                    int amount = item.Details.Description.Amount;
                    // Example: amount -2 gives "-2 name" in tomato, followed by the per-turn text;
                    // amount 3 gives an uncoloured "+" then "3 name" in grey.
                    if (amount > 0)
                    {
                        description += "+";
                    }
                    description += ("" + amount.ToString().Bold() + " " + loc.GetText(item.Details.Description.NameKey)).Color(fontInfo.GetColor(amount >= 0 ? FontColor.GreyText : FontColor.IconLightTomato)) + perTurn;
                }
            }
            return description;
        }
    }
}
