/*
 * Draws a garrison section for a details panel: a title, one row per garrison troop with its size
 * and uppercased plural name, then a single row for the faction's ballista unit when one is found.
 * Each row's text goes through ColorGarrisonText, which colours the part before the first slash
 * grey and the rest purple. Nothing is drawn when the garrison is empty or IsFirstLevel is set.
 */
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Gamestate.Unit;
using SongsOfConquest.Common.Localization;
using System.Collections.Generic;
using UnityEngine;

namespace SongsOfConquest.Common.Details
{
    public class GarrisonDetails : IDetails
    {
        public IFactionLookup FactionLookup;
        public List<TroopReference> Garrison;
        public int FactionId;
        public bool IsFirstLevel;

        public DetailsFrame Frame => DetailsFrame.Primary;

        public bool IsSecondary { get; set; }

        /// <summary>
        /// Null and empty lists both count as no garrison.
        /// </summary>
        public bool HasGarrison => Garrison != null && Garrison.Count > 0;

        public void Draw(IDetailsDrawer drawer, ILocalizationHandler loc)
        {
            if (!HasGarrison)
            {
                return;
            }
            // A first-level garrison draws nothing even when troops are present.
            if (IsFirstLevel)
            {
                return;
            }

            var faction = FactionLookup.GetFaction(this.FactionId);
            drawer.AddTextLeftRight(loc.GetText("Adventure/BuildMenu/Garrison"), string.Empty);

            drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.Large);
            for (int i = 0; i < Garrison.Count; i++)
            {
                var item = Garrison[i];
                var unitDef = FactionLookup.GetUnit(item);

                string unitName = loc.GetPluralTextGeneric(unitDef.NameKey).ToUpper();

                // The troop size and uppercased name fill the localized template.
                string descriptionWithAmtAndName = loc.GetText("Adventure/BuildMenu/Garrison/MaxSize", item.Size, unitName);

                descriptionWithAmtAndName = ColorGarrisonText(descriptionWithAmtAndName);

                drawer.AddEntry(null, descriptionWithAmtAndName, string.Empty, false);
            }

            // Add the Baliestra!
            var baliestraUnitDef = FactionLookup.GetUnit(faction.BallistaReference);
            // The ballista row appears only when the faction's ballista reference resolves to a
            // unit, always with a count of 1.
            if (baliestraUnitDef!=null)
            {
                string unitName = loc.GetPluralTextGeneric(baliestraUnitDef.NameKey).ToUpper();
                string descriptionWithAmtAndName = loc.GetText("Adventure/BuildMenu/Garrison/Ballista", 1, unitName);
                descriptionWithAmtAndName = ColorGarrisonText(descriptionWithAmtAndName);
                drawer.AddEntry(null, descriptionWithAmtAndName, string.Empty, false);
            }

            drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.VeryLarge);
        }

        public static string ColorGarrisonText(string text)
        {
            // first color only name
            var indexOfPerCapital = text.IndexOf('/');
            // Text without a slash is returned uncoloured.
            if (indexOfPerCapital < 0)
            {
                return text;
            }
            // Example: "A/B" becomes "A" in grey followed by "/B" in purple; the slash stays with
            // the second part.
            text = text.Substring(0, indexOfPerCapital).Color(FontManifest.Load().GetColor(FontColor.GreyText)) + text.Substring(indexOfPerCapital).Color(FontManifest.Load().GetColor(FontColor.IconEndOfTurnPurple));
            return text;
        }
    }
}
