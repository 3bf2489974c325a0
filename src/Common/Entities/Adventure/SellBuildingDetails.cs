/*
 * Draws the tooltip for selling a map building, as a struct that reads everything from its
 * AdventureMapEntityDetails. With a sell value it shows a header and one row per cost entry in a
 * large frame. Without one it shows only the sell line in a small frame.
 */
using System.Linq;
using SongsOfConquest.Client.Menu.Tooltip;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Localization;
using UnityEngine;

namespace SongsOfConquest.Common.Entities.Adventure
{
    public struct SellBuildingDetails : IDetails
    {
        public AdventureMapEntityDetails MapEntityDetails;

        public DetailsFrame Frame => MapEntityDetails.HasSellValue ? DetailsFrame.Large : DetailsFrame.Small;

        /// <summary>
        /// The readonly getter lets the property be read through readonly struct references without
        /// forcing a defensive copy.
        /// </summary>
        public bool IsSecondary {readonly get; set; }

        public void Draw(IDetailsDrawer drawer, ILocalizationHandler loc)
        {
            var entityName = loc.GetText(MapEntityDetails.Description.NameKey);
            if (MapEntityDetails.HasSellValue)
            {
                drawer.AddHeaderDivider(loc.GetText("GameActions/Adventure/SellBuilding", entityName), string.Empty,
                    Color.clear, FontType.Header, FontType.Medium,
                    HorizontalAlignment.Center, VerticalAlignment.Center);
                drawer.AddTextLeftRight(loc.GetText("Common/Details/MapEntitySellValue"), string.Empty);
                drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.x12);

                // Each cost entry becomes a resource-icon row with its amount. The last argument
                // is true for odd indexes, so rows 1, 3 and 5 are flagged and rows 0, 2 and 4 are
                // not.
                for (int index = 0; index < MapEntityDetails.SellValue.Cost.SortedCostEntries.ToList().Count; index++)
                {
                    var cost = MapEntityDetails.SellValue.Cost.SortedCostEntries.ToList()[index];
                    drawer.AddEntry(drawer.GetResourceIcon((int)cost.Type, true), cost.Amount.ToString(), string.Empty,index % 2 != 0);
                }
            }
            else
            {
                drawer.AddText(loc.GetText("GameActions/Adventure/SellBuilding", entityName), 
                    FontType.Medium, HorizontalAlignment.Center, VerticalAlignment.Center, FontColor.Default);
            }
        }
    }
}
