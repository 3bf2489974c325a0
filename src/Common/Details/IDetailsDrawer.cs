using SongsOfConquest.Client.Menu.Tooltip;
using SongsOfConquest.Client.UI;
using UnityEngine;

namespace SongsOfConquest.Common.Details
{
    /// <summary>
    /// Builds the rows of a details panel, top to bottom, in the order of the calls.
    /// </summary>
    public interface IDetailsDrawer
    {
        /// <summary>
        /// Adds a text row; the returned text can still be changed, e.g. recoloured.
        /// </summary>
        UITextMesh AddText(string text, FontType font = FontType.Normal, HorizontalAlignment horizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment verticalAlignment = VerticalAlignment.Middle, FontColor color = FontColor.Default);

        UITextMesh AddText(string text, FontType font, FontColor color);

        UITextMesh AddText(string text, HorizontalAlignment alignment, VerticalAlignment textAlignment, FontType fontType, FontColor color);

        /// <summary>
        /// A label on the left and its value on the right, on a background.
        /// </summary>
        void AddTextWithBackground(string label, string value);

        void AddSingleTextWithBackground(string text);

        /// <summary>
        /// A header line with a text below it.
        /// </summary>
        void AddTextWithHeader(string header, string text);

        void AddTextLeftRight(string left, string right);

        void AddTextWithDivider(string title, string value);

        /// <summary>
        /// An icon, a text and a value in one row; alternate rows get a different background.
        /// </summary>
        void AddEntry(Sprite icon, string label, string value = null, bool alternate = false, bool forceHorizontalLayout = false);

        /// <summary>
        /// A label with the icon of the input to use; no input (the default) shows no icon.
        /// </summary>
        void AddLabelWithImage(string text, InputType inputType = default);

        void AddLabelsWithInputTypes(string firstText, InputType firstInput, string secondText, InputType secondInput,
            string thirdText, InputType thirdInput);

        void AddSpace(DetailsEmptySpace.DetailsSpaceSize size);

        void AddImageDivider();

        /// <summary>
        /// A header and a sub header above a divider tinted in the given colour (clear: no tint).
        /// </summary>
        void AddHeaderDivider(string header, string subHeader, Color color = default, FontType headerFont = FontType.Header,
            FontType subHeaderFont = FontType.Medium, HorizontalAlignment horizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment verticalAlignment = VerticalAlignment.Middle);

        void AddSpellHeader(string name, string subHeader);

        void AddFrameTopHex(Sprite icon);

        void AddFrameTopCircle(Sprite icon);

        void AddBottomFade(Color color);

        void AddUpgradeLevel(string label, int level, int maxLevel);

        void AddImage(Sprite image);

        /// <summary>
        /// Rows added until EndHorizontal are placed side by side.
        /// </summary>
        void BeginHorizontal();

        void EndHorizontal();

        /// <summary>
        /// A description shown in a side panel next to the details.
        /// </summary>
        void RegisterSidePanelDescription(DetailsSidePanelDescription description);

        Sprite GetResourceIcon(int resourceType, bool large = false);
        Sprite GetTroopIcon();
        Sprite GetDefenceIcon();
        Sprite GetPillageIcon();
        Sprite GetBuildingInProgressIcon();
        Sprite GetUpgradeIcon();
    }
}
