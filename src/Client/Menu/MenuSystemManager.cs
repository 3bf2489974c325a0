using SongsOfConquest.Client.Adventure;

namespace SongsOfConquest.Client.Menu
{
    /// <summary>
    /// Holds the menu systems registered by the main menu and the adventure; each is null until set.
    /// </summary>
    public class MenuSystemManager : IMenuSystemManager
    {
        public IMenuSystem Main { get; private set; }
        public IAdventureMenuSystem AdventureMenusystem { get; private set; }

        public void Set(IMenuSystem menuSystem)
        {
            Main = menuSystem;
        }

        public void Set(IAdventureMenuSystem adventureMenuSystem)
        {
            AdventureMenusystem = adventureMenuSystem;
        }
    }
}
