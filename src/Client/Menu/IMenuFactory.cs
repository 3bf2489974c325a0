/*
 * Supplies menu colors and placeholder factories for main and main foldout buttons, both producing
 * IUIButton instances.
 */
namespace SongsOfConquest.Client.Menu
{
    using SongsOfConquest.Client.UI;
    using Zenject;

    public interface IMenuFactory
    {
        public IMenuColorCollection Color { get;  }

        public PlaceholderFactory<IUIButton> MainFoldoutButton { get; }
        public PlaceholderFactory<IUIButton> MainButton { get; }

    }
}
