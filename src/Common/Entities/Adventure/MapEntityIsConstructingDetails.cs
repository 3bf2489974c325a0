/*
 * Draws the small tooltip for a map entity that is building something: a large header naming the
 * building under construction, and optionally a left-click select hint.
 */
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Localization;

namespace SongsOfConquest.Common.Entities.Adventure
{
    public class MapEntityIsConstructingDetails : IDetails
    {
        public bool CanSelect;
        public bool IsCurrentLocal = true;
        public string ConstructingBuildingNameKey;

        public DetailsFrame Frame => DetailsFrame.Small;
        public bool IsSecondary { get; set; }

        public void Draw(IDetailsDrawer drawer, ILocalizationHandler loc)
        {
            drawer.AddText(loc.GetText("Adventure/Tooltips/ConstructingDescription",
                loc.GetText(ConstructingBuildingNameKey)), FontType.Large, HorizontalAlignment.Center, VerticalAlignment.Center, FontColor.Default);
            // The hint needs both CanSelect and IsCurrentLocal. Because IsCurrentLocal defaults to
            // true, only CanSelect matters unless a caller clears it.
            if (CanSelect && IsCurrentLocal)
            {
                drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.x8);
                drawer.AddLabelWithImage(loc.GetText("Adventure/TooltipInstruction/Select"),
                    InputType.LeftMouseClickOrSelect);
            }
        }
    }
}
