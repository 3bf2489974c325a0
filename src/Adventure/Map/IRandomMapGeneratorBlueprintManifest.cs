/*
 * Holds blueprints from two sources, mods and remotes, each cleared on its own. Adders take raw
 * JSON and report failure with false and an error message.
 */
namespace SongsOfConquest.Adventure.Map
{
    public interface IRandomMapGeneratorBlueprintManifest
    {
        void ClearMods();
        bool AddFromMod(string modName, string fileName, string json, out string errorMessage);
        void ClearRemotes();
        bool AddFromRemote(string identifier, string json, out string errorMessage);
        System.Collections.Generic.IEnumerable<IRandomMapGeneratorBlueprint> GetAll();
        IRandomMapGeneratorBlueprint GetByName(string name);
    }
}
