namespace Fennelia.Utilities
{
    /// <summary>Loads data assets shipped with the game by their path.</summary>
    public interface IDataLoader
    {
        /// <summary>The asset at the path, or null when there is none of that type.</summary>
        T Load<T>(string path) where T : class;

        /// <summary>Every asset of the type under the folder path.</summary>
        T[] LoadAll<T>(string path) where T : class;
    }
}
