/*
 * Renders a research entry: a header with name, description and bacteria text, then the cost, the
 * research it depends on, and optionally a debug view of its bacterias. RequiredResearch holds
 * nested ResearchDetails, but only the direct entries' names and icons are listed. Their own
 * requirements are not walked.
 */
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Client;
using SongsOfConquest.Client.Settings;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.Common.Research;
using UnityEngine;

namespace SongsOfConquest.Common.Details {
    public struct ResearchDetails : IDetails {
        public DetailsFrame Frame => DetailsFrame.FrameTopHex;
        private bool _isSecondary;
        public bool IsSecondary { get => _isSecondary; set => _isSecondary = value; }

        public ResearchTypes Type;
        public DescriptionDetails Description;
        public string ResearchMapEntityNameKey;
        public CostDetails Cost;
        public List<ResearchDetails> RequiredResearch;
        public List<ResearchTypes> PurchasedResearch;
        public List<IDetails> Bacterias;

        public void Draw(IDetailsDrawer drawer, ILocalizationHandler loc) {
            DrawNameHeaderWithDescription(drawer, loc);
            Cost.Draw(drawer, loc);
            DrawRequiredResearch(drawer, loc, RequiredResearch, PurchasedResearch);
            DrawBacteriaDetails(drawer, loc);
        }

        public void DrawNameHeaderWithDescription(IDetailsDrawer drawer, ILocalizationHandler loc) {
            drawer.AddHeaderDivider(loc.GetText(Description.NameKey), loc.GetText(Description.DescriptionKey));
            // Joins each bacteria's description into one paragraph, with no separator added here.
            // Bacterias must be non-null, since Aggregate throws on a null source.
            string bacteriaText = Bacterias.Aggregate("", (current, bacteriaDetails) => current + DetailUtilities.GetBacteriaDescription(bacteriaDetails, loc));

            drawer.AddText(bacteriaText, FontType.Paragraph);
        }

        public void DrawBacteriaDetails(IDetailsDrawer drawer, ILocalizationHandler loc) {
            // The debug view appears only when the player pref is exactly 1. An unset key reads as
            // 0 and hides it.
            if (PlayerPrefs.GetInt(ClientDebugSettings.ShowExtensiveBacteriaDetailsKey, 0) == 1) {
                DetailUtilities.DrawBacteriaDetailsDebug(Bacterias, drawer, loc);
            }
        }

        private static void DrawRequiredResearch(IDetailsDrawer drawer,  ILocalizationHandler loc, List<ResearchDetails> requiredResearch, IEnumerable<ResearchTypes> purchasedResearch) {
            if (requiredResearch != null && requiredResearch.Count > 0) {
                drawer.AddTextLeftRight("<uppercase>" + "Common/Details/RequiredResearch".Localize(loc) + "</uppercase>", string.Empty);
                drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.Large);
                foreach (ResearchDetails subResearch in requiredResearch) {
                    // A null purchased list makes isUnpurchased false for every entry, so all
                    // names take the HighlighRed color. Otherwise, entries missing from the list
                    // are shown in orange.
                    bool isUnpurchased = purchasedResearch != null && !purchasedResearch.Contains(subResearch.Type);
                    string nameKey = loc.GetText(subResearch.Description.NameKey);
                    nameKey = isUnpurchased ? nameKey.Color(FontManifest.Load().GetColor(FontColor.Orange)) : nameKey.Color(FontManifest.Load().GetColor(FontColor.HighlighRed));
                    // Each entry reads as the colored research name followed by the localized map
                    // entity name in parentheses.
                    nameKey += " (" + loc.GetText(subResearch.ResearchMapEntityNameKey) + ")";
                    drawer.AddEntry(subResearch.Description.Icon, nameKey);
                }
                drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.Double);
            }
        }
    }
}
