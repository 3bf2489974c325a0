/*
 * A Zenject factory that creates IUIListView instances.
 */
using Zenject;

namespace SongsOfConquest.Client.UI
{
	public class UIListViewFactory : PlaceholderFactory<IUIListView>
    {
    }
}
