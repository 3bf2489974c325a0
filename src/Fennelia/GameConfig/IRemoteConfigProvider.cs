using System;
using System.Collections.Generic;

namespace Fennelia.GameConfig
{
    /// <summary>Named JSON documents that can be refreshed while the game runs.</summary>
    public interface IRemoteConfigProvider
    {
        /// <summary>Raised after the documents have been reloaded.</summary>
        event Action OnChanged;

        IEnumerable<string> GetKeys();

        /// <summary>The document under the key as JSON text, or the default when there is none.</summary>
        string GetJson(string key, string defaultValue);

        /// <summary>Reads the documents again and calls back when done.</summary>
        void Reload(Action onComplete);
    }
}
