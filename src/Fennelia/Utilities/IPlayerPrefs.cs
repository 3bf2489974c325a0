/*
 * Reads and writes the local player's preferences by string key; every typed getter takes a
 * default value as its fallback.
 */
namespace Fennelia.Utilities
{
    /// <summary>Persistent key/value preferences of the local player.</summary>
    public interface IPlayerPrefs
    {
        bool HasKey(string key);
        string GetString(string key, string defaultValue);
        void SetString(string key, string value);
        int GetInt(string key, int defaultValue);
        void SetInt(string key, int value);
        bool GetBool(string key, bool defaultValue);
        void SetBool(string key, bool value);
    }
}
