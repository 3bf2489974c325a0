namespace Fennelia.GameConfig
{
    /// <summary>
    /// Read access to the game's tuning values. Keys are dot-separated paths into the config,
    /// for example "towns.buildingsRazedPerTurn".
    /// </summary>
    public interface ISimpleGameConfig
    {
        bool HasValue(string key);

        /// <summary>The value at the key, or the default when the key is missing or of another type.</summary>
        T GetValue<T>(string key, T defaultValue = default);

        /// <summary>Same as GetValue: the value at the key, or the default.</summary>
        T TryGetValue<T>(string key, T defaultValue);

        /// <summary>Whether the key holds a value of the type; when not, value is the default.</summary>
        bool TryGetValue<T>(string key, out T value, T defaultValue = default);
    }
}
