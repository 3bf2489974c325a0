using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.Localization;

namespace SongsOfConquest.Common.Details
{
    /// <summary>
    /// A title and a text. Each is given either as a localization key or as ready text; the key
    /// wins when both are set, and a part with neither is left out.
    /// </summary>
    public struct PlainTextDetails : IDetails
    {
        public string Title;
        public string TitleKey;
        public string Text;
        public string TextKey;

        public void Draw(IDetailsDrawer drawer, ILocalizationHandler loc)
        {
            string title = !string.IsNullOrEmpty(TitleKey) ? loc.GetText(TitleKey) : Title;
            string text = !string.IsNullOrEmpty(TextKey) ? loc.GetText(TextKey) : Text;

            if (!string.IsNullOrEmpty(title))
            {
                drawer.AddText(title, FontType.MediumBold, HorizontalAlignment.Center, VerticalAlignment.Middle, FontColor.TextWhite);
            }

            if (!string.IsNullOrEmpty(text))
            {
                if (!string.IsNullOrEmpty(title))
                {
                    drawer.AddSpace(DetailsEmptySpace.DetailsSpaceSize.Small);
                }
                drawer.AddText(text, FontType.Normal, HorizontalAlignment.Center, VerticalAlignment.Middle, FontColor.Default);
            }
        }
    }
}
