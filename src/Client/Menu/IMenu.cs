/*
 * Declares a poolable menu that reports whether it shows at start and receives open and close
 * notifications.
 */
using SongsOfConquest.Client.UI;

namespace SongsOfConquest.Client.Menu
{
    public interface IMenu : IPoolable
    {
        bool ShowOnStart { get; }
        void OnOpened();
        void OnClosed();
    }
}
