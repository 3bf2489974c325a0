/*
 * Builds the small tooltip for a map entity that has already been visited or claimed. The header
 * depends on ownership and on whether the last visit came from an enemy, and information lines and
 * a select hint follow.
 */
using System.Collections.Generic;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Localization;

namespace SongsOfConquest.Common.Entities.Adventure
{
    public class MapEntityDidVisitDetails : IDetails
    {
        public string NameKey;
        public bool IsOwner;
        public bool LastVisitWasEnemy;

        public bool IsCurrentLocal = true;

        public List<string> InformationLines = new List<string>();
        
        public DetailsFrame Frame => DetailsFrame.Small;
        public bool IsSecondary { get; set; }

        public void Draw(IDetailsDrawer drawer, ILocalizationHandler loc)
        {
            // Non-owners get the already-visited header, and an enemy last visit appends
            // /AnotherTeam to that key. Both branches pass the localized entity name as the format
            // argument.
            if(!IsOwner)
            {
                var descriptionKey = "Adventure/Tooltips/AlreadyVisitedHeader";

                if (LastVisitWasEnemy)
                {
                    descriptionKey += "/AnotherTeam";
                }

                drawer.AddText(loc.GetText(
                    descriptionKey, loc.GetText(NameKey)), 
                    FontType.Large, HorizontalAlignment.Center, VerticalAlignment.Center, FontColor.Default);
            }
            else
            {
                drawer.AddText(loc.GetText("Adventure/Tooltips/ClaimedHeader", loc.GetText(NameKey)),  FontType.Large, HorizontalAlignment.Center, VerticalAlignment.Center, FontColor.Default);
            }

            // Information lines are hidden after an enemy visit. The divider is drawn only when at
            // least one line follows, so an empty list adds nothing.
            if (!LastVisitWasEnemy)
            {
                if (InformationLines.Count > 0)
                {
                    drawer.AddImageDivider();
                }

                foreach (string line in InformationLines)
                {
                    drawer.AddText(line, FontType.Medium, HorizontalAlignment.Center, VerticalAlignment.Center, FontColor.Default);
                }
            }

            // The select instruction needs both ownership and the local view, and IsCurrentLocal
            // defaults to true.
            if (IsOwner && IsCurrentLocal)
            {
                drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.x8);
                drawer.AddLabelWithImage(loc.GetText("Adventure/TooltipInstruction/Select"),
                    InputType.LeftMouseClickOrSelect);
            }
        }
    }
}
