/*
 * Describes a hovered battle tile. It shows the travel cost and, when the tile can be reached with
 * the remaining movement, adds a click-to-move prompt and uses the secondary frame.
 */
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Localization;
using UnityEngine;

namespace SongsOfConquest.Client.Battle
{
    public class BattleTileDetails : IDetails
    {
        public void Draw(IDetailsDrawer drawer, ILocalizationHandler loc)
        {
            // The displayed cost is floored, but both comparisons use the raw float. A cost of 3.5
            // with 3 movement left shows "3" in the negative color and gives no move prompt.
            var travelCost = Mathf.FloorToInt(TravelCost).ToString();
            if (TravelCost > MovementLeft)
            {
                travelCost = travelCost.ColorNegative();
            }
            
            drawer.AddText(loc.GetText("Battle/InspectTile/TravelCost", travelCost));
            
            if (TravelCost <= MovementLeft)
            {
                drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.Normal);
                drawer.AddLabelWithImage(loc.GetText("Battle/InspectTile/ClickToMove"), InputType.RightMouseClickOrCursorConfirm);
            }
        }

        /// <summary>
        /// Reachable tiles use the secondary frame and unreachable tiles the primary frame, using
        /// the same test as Draw.
        /// </summary>
        public DetailsFrame Frame => TravelCost <= MovementLeft ? DetailsFrame.Secondary : DetailsFrame.Primary;

        public bool IsSecondary { get; set; }

        public int MovementLeft;
        public float TravelCost;
    }
}
