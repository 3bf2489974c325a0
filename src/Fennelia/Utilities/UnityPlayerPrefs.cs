/*
 * Passes preferences through to the engine's PlayerPrefs. Every setter saves at once, so a written
 * value is persisted before the call returns.
 */
namespace Fennelia.Utilities
{
    /// <summary>Preferences kept in the engine's PlayerPrefs; booleans are stored as 0 or 1.</summary>
    public class UnityPlayerPrefs : IPlayerPrefs
    {
        public bool HasKey(string key) => UnityEngine.PlayerPrefs.HasKey(key);

        public string GetString(string key, string defaultValue) => UnityEngine.PlayerPrefs.GetString(key, defaultValue);

        public void SetString(string key, string value)
        {
            UnityEngine.PlayerPrefs.SetString(key, value);
            UnityEngine.PlayerPrefs.Save();
        }

        public int GetInt(string key, int defaultValue) => UnityEngine.PlayerPrefs.GetInt(key, defaultValue);

        public void SetInt(string key, int value)
        {
            UnityEngine.PlayerPrefs.SetInt(key, value);
            UnityEngine.PlayerPrefs.Save();
        }

        /// <summary>
        /// Any nonzero stored number reads as true. A missing key returns the default through the 1
        /// or 0 it maps to.
        /// </summary>
        public bool GetBool(string key, bool defaultValue) => UnityEngine.PlayerPrefs.GetInt(key, defaultValue ? 1 : 0) != 0;

        public void SetBool(string key, bool value) => SetInt(key, value ? 1 : 0);
    }
}
