/*
 * Tooltip for the eject-commander action in a small frame, adding a reason line only when
 * validation failed because the building is converting.
 */
using SongsOfConquest.Client;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Localization;
using Fennelia.Networking;
using SongsOfConquest.Common.Adventure;

namespace SongsOfConquest.Common.Entities.Adventure
{
    public struct EjectCommanderFromBuildingDetails : IDetails
    {
        public ValidationResult ValidationResult;

        public DetailsFrame Frame => DetailsFrame.Small;
        public bool IsSecondary { readonly get; set; }

        public void Draw(IDetailsDrawer drawer, ILocalizationHandler loc)
        {
            drawer.AddText(loc.GetText("GameActions/Adventure/EjectCommander"), FontType.PragmataPro_small, HorizontalAlignment.left, VerticalAlignment.top, FontColor.subHeader);
            // Other failure codes and successful results show only the action title.
            if (!ValidationResult.success && ValidationResult.errorCode == EjectCommanderFromBuildingCommand.IsConverting)
            {
                drawer.AddText(loc.GetText("GameActions/Adventure/EjectCommander/IsConverting"), FontType.PragmataPro_small, HorizontalAlignment.left, VerticalAlignment.top, FontColor.subHeader);
            }
        }
    }
}
