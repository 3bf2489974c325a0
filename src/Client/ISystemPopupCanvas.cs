/*
 * Popup canvas contract with only Show and Hide operations.
 */
namespace SongsOfConquest.Client
{
    public interface ISystemPopupCanvas
    {
        void Show();
        void Hide();
    }
}
