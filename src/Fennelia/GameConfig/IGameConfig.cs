using System;

namespace Fennelia.GameConfig
{
    /// <summary>
    /// The game's tuning values: a base config read at start-up, with temporary layers (from a
    /// saved game or a map) and single values set during play on top.
    /// </summary>
    public interface IGameConfig : ISimpleGameConfig
    {
        /// <summary>Raised whenever a value may have changed.</summary>
        event Action OnChanged;

        /// <summary>Loads the base config for the named environment and drops all temporary layers.</summary>
        void Initialize(string environmentName);

        /// <summary>Lays the given JSON object over the current values until the next Initialize.</summary>
        void ApplyTemporary(string json);

        /// <summary>Sets one value; the text is read as JSON when it is valid JSON, otherwise kept as a string.</summary>
        void SetValue(string key, string value);

        /// <summary>The current values, base and layers merged, as one JSON object.</summary>
        string ToJsonString();

        /// <summary>Display data configured for the given platform user id, if any.</summary>
        bool TryGetVip(string userId, out VipInformation vip);
    }
}
