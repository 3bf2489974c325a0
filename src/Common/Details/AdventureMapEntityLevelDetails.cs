/*
 * Describes what one level of an upgradable map entity adds: income, garrison and extra build
 * sites. All of these are drawn inside the level's requirements block through a callback. Each
 * part is optional and is skipped when it is null or empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Client;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Localization;

namespace SongsOfConquest.Common.Details {
    public class AdventureMapEntityLevelDetails : IDetails {
        public DetailsFrame Frame => DetailsFrame.FrameTopHex;
        public bool IsSecondary { get; set; }
        public IncomeDetails Income { get; }
        public GarrisonDetails Garrison { get; }
        public BuildingRequirementsDetails Requirements { get; }
        
        /// <summary>
        /// Sizes of the build sites this level adds, with one list entry per site, so repeated
        /// entries express the count.
        /// </summary>
        private List<BuildSiteSize> _newBuildSites;
        
        public AdventureMapEntityLevelDetails(
            IncomeDetails income, BuildingRequirementsDetails requirements,
            List<BuildSiteSize> newBuildSites, GarrisonDetails garrison) {
            Income = income;
            Garrison = garrison;
            Requirements = requirements;
            _newBuildSites = newBuildSites;
        }

        public void Draw(IDetailsDrawer drawer, ILocalizationHandler loc) {
            // When Requirements is null the callback is never handed over, so income, garrison and
            // build sites are not drawn either.
            Requirements?.Draw(drawer, loc, () => {
                if (Income != null && Income.HasIncome) {
                    Income.Draw(drawer, loc);
                }

                if (Garrison != null && Garrison.HasGarrison) {
                    Garrison.Draw(drawer, loc);
                }

                if (_newBuildSites != null && _newBuildSites.Count > 0) {
                    drawer.AddTextLeftRight(loc.GetText("Adventure/Tooltips/Upgrade/ExtraBuildSites"), string.Empty);
                    drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.Large);
                    // Sites are grouped by size, and one line is written for each size with a
                    // non-zero count. For example, [Small, Small, Large] gives small 2, medium 0
                    // and large 1. That produces a Small line with count 2 and a Large line with
                    // count 1, with no Medium line.
                    int small = _newBuildSites.Count(x => x == BuildSiteSize.Small);
                    int medium = _newBuildSites.Count(x => x == BuildSiteSize.Medium);
                    int large = _newBuildSites.Count(x => x == BuildSiteSize.Large);
                    if (small > 0) {
                        // The leading space indents the line. The plural form of the size name is
                        // chosen from the same count that is passed to the format.
                        drawer.AddText(" " + loc.GetText("Adventure/Tooltips/Upgrade/ExtraBuildSites/Format", small, loc.GetPluralText("MapEntities/BuildSite/Small", small)), FontType.Paragraph);
                    }

                    if (medium > 0) {
                        drawer.AddText(" " + loc.GetText("Adventure/Tooltips/Upgrade/ExtraBuildSites/Format", medium, loc.GetPluralText("MapEntities/BuildSite/Medium", medium)), FontType.Paragraph);
                    }

                    if (large > 0) {
                        drawer.AddText(" " + loc.GetText("Adventure/Tooltips/Upgrade/ExtraBuildSites/Format", large, loc.GetPluralText("MapEntities/BuildSite/Large", large)), FontType.Paragraph);
                    }
                    drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.Double);
                }
            });
        }
    }
}
