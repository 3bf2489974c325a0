/*
 * Builds the tooltip for constructing on a build site: a name header with the description, the
 * build time, then the entity's requirements. The requirement details get a callback that draws
 * the level details, so level info appears wherever the requirements drawer places its extras.
 */
#nullable enable
using SongsOfConquest.Client.UI;
using UnityEngine;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Localization;

namespace SongsOfConquest.Common.Entities.Adventure
{
    public struct BuildOnBuildSiteDetails : IDetails
    {
        public AdventureMapEntityDetails MapEntityDetails;

        public DetailsFrame Frame => DetailsFrame.Standard;

        public bool IsSecondary { readonly get; set; }

        public void Draw(IDetailsDrawer drawer, ILocalizationHandler loc)
        {
            string name = loc.GetText(MapEntityDetails.Description.NameKey);
            drawer.AddHeaderDivider(name, loc.GetText(MapEntityDetails.Description.DescriptionKey).Color(FontManifest.Load().GetColor(FontColor.def)), Color.clear);
            drawer.AddTextWithBackground(loc.GetText("Adventure/Tooltips/Build/BuildTimeLabel"), loc.GetPluralText("Adventure/Tooltips/Build/BuildTime", MapEntityDetails.BuildTime, MapEntityDetails.BuildTime));

            drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.Large);

            // A copy of the struct is needed because lambdas inside a struct cannot capture this.
            var self = this;
            self.MapEntityDetails.RequirementDetails.Draw(drawer, loc, () => self.DrawExtras(drawer, loc));
        }

        void DrawExtras(IDetailsDrawer drawer, ILocalizationHandler loc)
        {
            // Entities without levels count as level 1, so index 0 of LevelDetails is used.
            var buildingLevel = 1;

            if (MapEntityDetails.HasLevels)
            {
                buildingLevel = MapEntityDetails.CurrentLevel;
            }

            // LevelDetails has level 1 at index 0; CurrentLevel 3 reads entry 2.
            MapEntityDetails.LevelDetails[buildingLevel - 1].Draw(drawer, loc);
        }
    }
}
