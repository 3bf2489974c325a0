/*
 * Tries to load a level by name, returning whether it exists together with the loaded map.
 */
using SongsOfConquest.Common.Map;
using Fennelia.Utilities;

namespace SongsOfConquest.Server.Adventure.Map.Provider
{
    public interface ICommonLevelLoader
    {
        Async<(bool Exists, MapFormat Map)> TryLoadLevel(string levelToLoad);
    }
}
