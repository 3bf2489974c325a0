/*
 * Tooltip for a ground tile under gamepad input: a terrain header, then one line chosen by the
 * tile state given to the constructor. Reachable tiles show a visit prompt bound to the south
 * button, while unexplored or unreachable tiles show text with no input.
 */
using SongsOfConquest.Client;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Localization;

namespace SongsOfConquest.Common.Entities.Adventure
{
    public class GroundGamepadDetails : IDetails
    {
        /// <summary>
        /// Set only in the constructor, and the sole value Draw varies on.
        /// </summary>
        private TileState _tileState;

        public GroundGamepadDetails(TileState tileState)
        {
            _tileState = tileState;
            Frame = DetailsFrame.Standard;
        }

        public enum TileState
        {
            Unexplored,
            Unreachable,
            CanReach
        }

        public DetailsFrame Frame { get; }

        public bool IsSecondary
        {
            set; get;
        }

        public void Draw(IDetailsDrawer drawer, ILocalizationHandler loc)
        {
            drawer.AddText(loc.GetText("Adventure/GamepadAdventureTileDetails/Terrain.Gamepad"), FontType.NotoSerifUi_med,
                HorizontalAlignment.left, VerticalAlignment.top, FontColor.subHeader);
            drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.Medium);

            // Each of the three states maps to one label.
            switch (_tileState)
            {
                case TileState.Unexplored:
                    drawer.AddLabelWithImage(loc.GetText("Adventure/GamepadAdventureTileDetails/Unexplored.Gamepad"), InputType.NoInput);
                    break;
                case TileState.Unreachable:
                    drawer.AddLabelWithImage(loc.GetText("Adventure/GamepadAdventureTileDetails/Unreachable.Gamepad"), InputType.NoInput);
                    break;
                case TileState.CanReach:
                    drawer.AddLabelWithImage(loc.GetText("Adventure/TooltipInstruction/Visit"), new InputType(global::InputActions.Gamepad.AdventureSouthButton));
                    break;
            }
        }

        /// <summary>
        /// Draw reads only the tile state, so two instances with equal states produce the same
        /// tooltip.
        /// </summary>
        public static bool HasSameOutput(GroundGamepadDetails a, GroundGamepadDetails b)
        {
            return a._tileState == b._tileState;
        }
    }
}
