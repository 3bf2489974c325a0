/*
 * Holds tooltip data for a troop ability and draws it in order: a blue header with the hotkey in
 * parentheses when one is set, a body chosen by Category, an optional movement cost line, and a
 * debug bacteria section controlled by a player preference.
 */
using System.Collections.Generic;
using SongsOfConquest.Client;
using SongsOfConquest.Client.Settings;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Localization;
using UnityEngine;

namespace SongsOfConquest.Common.Details
{
    public class TroopAbilityDetails : IDetails
    {
        public string HeaderKey;
        public string HotKey;
        public DescriptionDetails Description;
        public bool ShowCostSection = true;
        public int MovementCost;
        public List<IDetails> Bacterias;
        public TroopAbilityCategory Category;

        public DetailsFrame Frame => DetailsFrame.Default;

        public bool IsSecondary { get; set; }

        public void Draw(IDetailsDrawer drawer, ILocalizationHandler loc)
        {
            if (!string.IsNullOrEmpty(HotKey))
            {
                // With HotKey "Q", the header reads as the localized text followed by " (Q)".
                drawer.AddText($"{loc.GetText(HeaderKey)} ({HotKey})", FontType.MEDIUM_BOLD, HorizontalAlignment.CENTER, VerticalAlignment.CENTER, FontColor.BLUE);
            }
            else
            {
                drawer.AddText(loc.GetText(HeaderKey), FontType.MEDIUM_BOLD, HorizontalAlignment.CENTER, VerticalAlignment.CENTER, FontColor.BLUE);
            }

            drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.MEDIUM);

            switch (Category)
            {
                case TroopAbilityCategory.Song:
                case TroopAbilityCategory.Bacteria:
                    var description = string.Empty;
                    // Song and Bacteria categories join the description of each bacteria, one per
                    // line, so Bacterias must be non-null for these categories.
                    foreach (var bacteria in Bacterias)
                    {
                        description += DetailUtilities.GetBacteriaDescription(bacteria, loc) +"\n";
                    }

                    // A line break is inserted after every colon, which splits "label: value"
                    // across two lines. The Trim then removes leading and trailing spaces and
                    // newlines, including the final one added in the loop.
                    description = description.Replace(":", ":\n");
                    drawer.AddText(description.Trim(' ', '\n'), FontType.SMALL_BOLD, HorizontalAlignment.CENTER, VerticalAlignment.CENTER, FontColor.BLACK );
                    break;
                case TroopAbilityCategory.SummonTroop:
                // Summon, default and any other category draw the plain description instead.
                case TroopAbilityCategory.Default:
                default:
                    Description.Draw(drawer, loc);
                    break;
            }


            drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.LARGE);

            if(ShowCostSection)
                drawer.AddLabelWithImage(loc.GetText("Units/Abilities/CostDescription", MovementCost), InputType.LeftMouseClick);

            DrawBacteriaDetails(drawer,loc);
        }

        private void DrawBacteriaDetails(IDetailsDrawer drawer, ILocalizationHandler loc)
        {
            // Extra bacteria detail is drawn only when the preference is stored as 1; a missing
            // key reads as 0 and shows nothing.
            if(PlayerPrefs.GetInt(ClientDebugSettings.ShowExtensiveBacteriaDetailsKey, 0) == 1)
                DetailUtilities.DrawBacteriaDetailsDebug(Bacterias, drawer, loc);
        }
    }
}
