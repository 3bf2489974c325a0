/*
 * Wraps UnityEngine.PlayerPrefs with a key prefix, so each settings group reads and writes
 * "<prefix><name>" keys; child stores extend the prefix and share the change callback. Writes go
 * through Set, which skips unchanged values. Every real write or deletion calls PlayerPrefs.Save
 * and then the callback.
 */
using System;

namespace SongsOfConquest.Client.Settings
{
    /// <summary>
    /// Reads and writes settings in the engine's PlayerPrefs under a key prefix. Every write is
    /// saved at once and reported through the change callback.
    /// </summary>
    public class SettingsStore
    {
        private readonly string _prefix;
        private readonly Action _onChanged;

        public SettingsStore(string prefix, Action onChanged)
        {
            _prefix = prefix;
            _onChanged = onChanged;
        }

        public SettingsStore CreateChild(string name)
        {
            // The dot is appended here, so a child "debug" of "settings." yields keys like
            // "settings.debug.CriticalHits".
            return new SettingsStore(_prefix + name + ".", _onChanged);
        }

        public bool GetBool(string name, bool defaultValue)
        {
            // Booleans are stored as the ints 1 or 0, and any nonzero stored int reads as true.
            return UnityEngine.PlayerPrefs.GetInt(_prefix + name, defaultValue ? 1 : 0) != 0;
        }

        public void SetBool(string name, bool value)
        {
            SetInt(name, value ? 1 : 0);
        }

        public int GetInt(string name, int defaultValue)
        {
            return UnityEngine.PlayerPrefs.GetInt(_prefix + name, defaultValue);
        }

        public void SetInt(string name, int value) => Set(name, value, UnityEngine.PlayerPrefs.GetInt, UnityEngine.PlayerPrefs.SetInt);

        public float GetFloat(string name, float defaultValue)
        {
            return UnityEngine.PlayerPrefs.GetFloat(_prefix + name, defaultValue);
        }

        public void SetFloat(string name, float value) => Set(name, value, UnityEngine.PlayerPrefs.GetFloat, UnityEngine.PlayerPrefs.SetFloat);

        public string GetString(string name, string defaultValue)
        {
            return UnityEngine.PlayerPrefs.GetString(_prefix + name, defaultValue);
        }

        public void SetString(string name, string value) => Set(name, value ?? string.Empty, UnityEngine.PlayerPrefs.GetString, UnityEngine.PlayerPrefs.SetString);

        public void DeleteKey(string name)
        {
            var key = _prefix + name;
            if (!UnityEngine.PlayerPrefs.HasKey(key))
            {
                return;
            }

            UnityEngine.PlayerPrefs.DeleteKey(key);
            Saved();
        }

        public bool HasKey(string name) => UnityEngine.PlayerPrefs.HasKey(_prefix + name);

        private void Set<T>(string name, T value, Func<string, T, T> get, Action<string, T> set)
        {
            var key = _prefix + name;
            // A write is skipped only when the key exists and already holds an equal value. The
            // new value serves as the default passed to get, but it is never used because the key
            // exists.
            if (UnityEngine.PlayerPrefs.HasKey(key) && Equals(get(key, value), value))
            {
                return;
            }

            set(key, value);
            // Saving on every write means PlayerPrefs is already written out when listeners react
            // to the change.
            Saved();
        }

        private void Saved()
        {
            UnityEngine.PlayerPrefs.Save();
            _onChanged?.Invoke();
        }
    }
}
