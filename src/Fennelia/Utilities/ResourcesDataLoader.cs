/*
 * IDataLoader over the engine's Resources API: Load converts the untyped result with as, and
 * LoadAll loads everything under the path, keeping only assets of type T.
 */
using System.Collections.Generic;

namespace Fennelia.Utilities
{
    /// <summary>Loads data assets from the engine's Resources folders.</summary>
    public class ResourcesDataLoader : IDataLoader
    {
        public T Load<T>(string path) where T : class
        {
            // An asset that exists but has another type also gives null.
            return UnityEngine.Resources.Load(path) as T;
        }

        public T[] LoadAll<T>(string path) where T : class
        {
            var result = new List<T>();
            foreach (var asset in UnityEngine.Resources.LoadAll(path))
            {
                if (asset is T typed)
                {
                    result.Add(typed);
                }
            }

            return result.ToArray();
        }
    }
}
