/*
 * Lists what is refunded when a construction is cancelled: a header, a caption, then one line per
 * resource in the order given by SortedCostEntries.
 */
#nullable enable
using SongsOfConquest.Client;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Localization;

namespace SongsOfConquest.Common.Entities.Adventure
{
    public class CancelConstructionDetails : IDetails
    {
        public string? NameKey;
        /// <summary>
        /// Refund amounts; each entry becomes a Resource and is formatted through the localization
        /// handler.
        /// </summary>
        public Cost ReceiveIfCancelledCost;

        public DetailsFrame Frame => DetailsFrame.Standard;

        public bool IsSecondary
        {
            set; get;
        }

        public void Draw(IDetailsDrawer drawer, ILocalizationHandler loc)
        {
            drawer.AddText(loc.GetText("GameActions/Adventure/CancelConstruction"), FontType.NotoSerifUi_med, HorizontalAlignment.left, VerticalAlignment.top, FontColor.subHeader);
            drawer.AddText(loc.GetText("Common/Details/MapEntityCancelConstructionValue"), FontType.PragmataPro_small, HorizontalAlignment.left, VerticalAlignment.top, FontColor.subHeader);
            // An empty cost leaves only the header and caption.
            foreach (var resource in ReceiveIfCancelledCost.SortedCostEntries)
            {
                drawer.AddText(new Resource(resource.Type, resource.Amount).ToLocalizedString(loc, true, true), FontType.PragmataPro_small, HorizontalAlignment.left, VerticalAlignment.top, FontColor.subHeader);
            }
        }
    }
}
