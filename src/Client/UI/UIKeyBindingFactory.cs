/*
 * A Zenject placeholder factory that creates IUIKeyBinding instances.
 */
using Zenject;

namespace SongsOfConquest.Client.UI
{
    public class UIKeyBindingFactory : PlaceholderFactory<IUIKeyBinding>
    {
    }
}
