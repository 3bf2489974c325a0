/*
 * Turns an army's troop list into tooltip text whose precision depends on the scouting detail
 * level, and builds the display name for hostile armies. GetTroopTexts dispatches on the level:
 * Far gives one size band for the whole army, Close gives a vague band per troop, and Complete
 * gives exact counts per troop. Any other level gives an empty list. The two key helpers map a
 * count to a band-named localization key with the faction key appended, one for per-troop sizes
 * and one for army headlines.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Localization;

namespace SongsOfConquest.Client.Gamestate.Facade
{
    public static class AdventureDetailUtilities
    {
        public static void AddTroopTexts(IEnumerable<TroopDetails> troops, ScoutingDetailLevel detailLevel, string baseFactionNameKey, IDetailsDrawer drawer, ILocalizationHandler loc)
        {
            // Texts are built first and then written out as one text row each, in troop order.
            var troopTexts = GetTroopTexts(troops, detailLevel, baseFactionNameKey, loc);
            for(int i = 0; i < troopTexts.Count; i++)
            {
                drawer.AddText(troopTexts[i]);
            }
        }

        public static List<string> GetTroopTexts(IEnumerable<TroopDetails> troops, ScoutingDetailLevel detailLevel, string baseFactionNameKey, ILocalizationHandler loc)
        {
            var troopTexts = new List<string>();
            switch (detailLevel)
            {
                case ScoutingDetailLevel.Far:
                    GetTroopTextsFar(troops, loc, troopTexts);
                    break;
                case ScoutingDetailLevel.Close:
                    GetTroopTextsClose(troops, baseFactionNameKey, loc, troopTexts);
                    break;
                case ScoutingDetailLevel.Complete:
                    GetTroopTextsComplete(troops, loc, troopTexts);
                    break;
            }
            return troopTexts;
        }

        private static void GetTroopTextsFar(IEnumerable<TroopDetails> troops, ILocalizationHandler loc, List<string> troopTexts)
        {
            // Bands use strict greater-than, so a sum of exactly 25 still gets 1 and 25, and 250
            // gets 100 and 250. An empty army sums to 0 and also lands in the 1 to 25 band. Above
            // 500 only the value 500 is passed.
            int sum = troops.Sum(troop => troop.Description.Amount);
            if (sum > 500)
            {
                troopTexts.Add(loc.GetText("Commanders/Tooltip/HostileArmyVeryLargeSizeDescription", 
                    500));
            }
            else
            {
                var minRange = 1;
                var maxRange = 25;
                if (sum > 250)
                {
                    minRange = 250;
                    maxRange = 500;
                }
                else if (sum > 100)
                {
                    minRange = 100;
                    maxRange = 250;
                }
                else if (sum > 25)
                {
                    minRange = 25;
                    maxRange = 100;
                }

                troopTexts.Add(loc.GetText("Commanders/Tooltip/HostileArmySizeDescription", minRange, maxRange));
            }
        }

        private static void GetTroopTextsClose(IEnumerable<TroopDetails> troops, string baseFactionNameKey, ILocalizationHandler loc, List<string> troopTexts)
        {
            foreach (var troop in troops)
            {
                var troopNameKey = troop.Description.NameKey;
                var troopAmount = troop.Description.Amount;
                var troopNamePlural = loc.GetPluralTextGroup(troopNameKey);
                // The size word comes from the faction-specific key for this amount, filled with
                // the troop's plural text group.
                var size = loc.GetText(GetTroopSizeLocalizationKey(troopAmount, baseFactionNameKey), troopNamePlural);

                string range = null;
                // These bands line up with GetTroopSizeLocalizationKey. An amount of 5 gives "1–5"
                // and the 1-5 key, 99 gives "51–99" and the 51-99 key, and 100 gives "100+" and
                // the OverHundred key. Amounts of zero or below fall into the first band in both.
                if (troopAmount <= 5)
                {
                    range = "1–5";
                }
                else if (troopAmount <= 10)
                {
                    range = "6–10";
                }
                else if (troopAmount <= 25)
                {
                    range = "11–25";
                }
                else if (troopAmount <= 50)
                {
                    range = "26–50";
                }
                else if (troopAmount <= 99)
                {
                    range = "51–99";
                }
                else
                {
                    range = "100+";
                }
                troopTexts.Add(loc.GetText("Units/GroupOfTroopsPattern", new { size, range}));
            }
        }

        private static void GetTroopTextsComplete(IEnumerable<TroopDetails> troops, ILocalizationHandler loc, List<string> troopTexts)
        {
            foreach (TroopDetails troop in troops)
            {
                TroopDetails currentTroop = troop;
                string nameKey = currentTroop.Description.NameKey;
                // Shows the exact amount, with the unit name pluralised for that amount.
                string pluralText = loc.GetPluralText(nameKey, currentTroop.Description.Amount);
                troopTexts.Add(loc.GetText("Units/NumberOfTroopsPattern", new
                {
                    amount = currentTroop.Description.Amount,
                    unitName = pluralText
                }));
            }
        }

        public static string GetTroopSizeLocalizationKey(int troopSize, string factionNameKey)
        {
            // Starts at the smallest band and is overwritten by the first lower bound that
            // matches, checked from the top, so both 6 and 10 yield 6-10.
            var key = "Units/TroopSize/1-5/" + factionNameKey;
            if (troopSize >= 100)
            {
                key = "Units/TroopSize/OverHundred/" + factionNameKey;
            }
            else if (troopSize >= 51)
            {
                key = "Units/TroopSize/51-99/" + factionNameKey;
            }
            else if (troopSize >= 26)
            {
                key = "Units/TroopSize/26-50/" + factionNameKey;
            }
            else if (troopSize >= 11)
            {
                key = "Units/TroopSize/11-25/" + factionNameKey;
            }
            else if (troopSize >= 6)
            {
                key = "Units/TroopSize/6-10/" + factionNameKey;
            }

            return key;
        }

        public static string GetTroopSizeHeadlineLocalizationKey(int troopSize, string factionNameKey)
        {
            // Headline bands: 25 stays 0-25, 26 gives 26-100, 500 gives 251-500, and only 501 and
            // above gives OverFiveHundred.
            var key = "Units/TroopSize/Headline/0-25/" + factionNameKey;
            if (troopSize > 500)
            {
                key = "Units/TroopSize/Headline/OverFiveHundred/" + factionNameKey;
            }
            else if (troopSize >= 251)
            {
                key = "Units/TroopSize/Headline/251-500/" + factionNameKey;
            }
            else if (troopSize >= 101)
            {
                key = "Units/TroopSize/Headline/101-250/" + factionNameKey;
            }
            else if (troopSize >= 26)
            {
                key = "Units/TroopSize/Headline/26-100/" + factionNameKey;
            }
            return key;
        }

        public static string GetLocalizedHostileName(ILocalizationHandler loc, 
            string encounterName, int totalArmyUnitCount, ScoutingDetailLevel detailLevel, string baseFactionNameKey, string factionNameKey)
        {
            // A named encounter overrides everything else. The name is tried as a key and passed
            // as its own fallback text.
            if (!String.IsNullOrEmpty(encounterName))
            {
                return loc.TryGetText(encounterName, encounterName);
            }
            
            if (detailLevel == ScoutingDetailLevel.Far)
            {
                // At Far detail the name uses only the faction name, with no army-size word.
                return loc.GetText("Commanders/Tooltip/HostileNameFormat", loc.GetText(factionNameKey));
            }

            // At closer detail, the headline key for the total unit count is localized with the
            // faction name as its argument, and that result fills the hostile-name format.
            return loc.GetText(
                "Commanders/Tooltip/HostileNameFormat", loc.GetText(
                    GetTroopSizeHeadlineLocalizationKey(totalArmyUnitCount, baseFactionNameKey)
                    , loc.GetText(factionNameKey)));
        }
    }
}
