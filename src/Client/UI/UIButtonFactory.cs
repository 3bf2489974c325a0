/*
 * A Zenject factory type; Create returns an IUIButton built from its binding.
 */
using Zenject;

namespace SongsOfConquest.Client.UI
{
    public class UIButtonFactory : PlaceholderFactory<IUIButton>
    {
    }
}
