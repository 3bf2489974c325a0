/*
 * Keeps layouts from mods and remotes, each cleared on its own. The mod adder also takes a mod
 * service identifier and latest version, and adders return false with an error message.
 */
namespace SongsOfConquest.Adventure.Map
{
    public interface IRandomMapGeneratorLayoutManifest
    {
        void ClearMods();
        bool AddFromMod(string modName, string identifier, string json, string modServiceIdentifier, string latestVersion, out string errorMessage);
        void ClearRemotes();
        bool AddFromRemote(string identifier, string json, out string errorMessage);
        System.Collections.Generic.IEnumerable<IRandomMapGeneratorLayout> GetAll();
        IRandomMapGeneratorLayout GetByName(string name);
    }
}
