/*
 * Shows or hides localized cursor text; duration defaults to -1f.
 */
namespace SongsOfConquest.Client.Adventure
{
    public interface ICursorText
    {
        void ShowText(string localizedText, float duration = -1f);
        void HideText();
    }
}
