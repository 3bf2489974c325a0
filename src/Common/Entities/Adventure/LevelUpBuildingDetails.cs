/*
 * Tooltip for upgrading a building: a header made from the building name inside the level-up text,
 * then one entry of LevelDetails.
 */
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Localization;
using UnityEngine;

namespace SongsOfConquest.Common.Entities.Adventure
{
    public struct LevelUpBuildingDetails : IDetails
    {
        public AdventureMapEntityDetails MapEntityDetails;

        public DetailsFrame Frame => DetailsFrame.Standard;

        public bool IsSecondary { readonly get; set; }

        public void Draw(IDetailsDrawer drawer, ILocalizationHandler loc)
        {
            var name = loc.GetText(MapEntityDetails.Description.NameKey);
            drawer.AddHeaderDivider(loc.GetText("GameActions/Adventure/LevelUpBuilding", name), string.Empty, Color.clear);

            var buildingLevel = MapEntityDetails.CurrentLevel;

            // Indexes LevelDetails by CurrentLevel with no -1 offset, so CurrentLevel 1 draws
            // entry 1; the level must be below the array length.
            MapEntityDetails.LevelDetails[buildingLevel].Draw(drawer, loc);
        }
    }
}
