// Stand-in for the game engine's UnityEngine API: key/value preferences kept in memory and saved to a JSON file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace UnityEngine {
    public static class PlayerPrefs {
        private static readonly object _lock = new object();
        private static Dictionary<string, string> _values;

        /// <summary>
        /// Preferences live in playerprefs.json under Application.persistentDataPath, unlike Unity,
        /// which uses a platform store such as the Windows registry.
        /// </summary>
        private static string FilePath => Path.Combine(Application.persistentDataPath, "playerprefs.json");

        private static Dictionary<string, string> Values {
            get {
                if (_values == null) {
                    _values = new Dictionary<string, string>();
                    try {
                        if (File.Exists(FilePath)) {
                            _values = JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath)) ?? new Dictionary<string, string>();
                        }
                    } catch (Exception e) {
                        Debug.LogWarning("Could not read preferences: " + e.Message);
                    }
                }
                return _values;
            }
        }

        public static void SetInt(string key, int value) => Set(key, "i:" + value.ToString(CultureInfo.InvariantCulture));

        public static void SetFloat(string key, float value) => Set(key, "f:" + value.ToString("R", CultureInfo.InvariantCulture));

        public static void SetString(string key, string value) => Set(key, "s:" + value);

        public static int GetInt(string key, int defaultValue) {
            string raw = Get(key);
            return raw != null && raw.StartsWith("i:", StringComparison.Ordinal) && int.TryParse(raw.Substring(2), NumberStyles.Integer, CultureInfo.InvariantCulture, out int v) ? v : defaultValue;
        }

        public static float GetFloat(string key, float defaultValue) {
            string raw = Get(key);
            return raw != null && raw.StartsWith("f:", StringComparison.Ordinal) && float.TryParse(raw.Substring(2), NumberStyles.Float, CultureInfo.InvariantCulture, out float v) ? v : defaultValue;
        }

        public static string GetString(string key, string defaultValue) {
            string raw = Get(key);
            return raw != null && raw.StartsWith("s:", StringComparison.Ordinal) ? raw.Substring(2) : defaultValue;
        }

        public static bool HasKey(string key) {
            lock (_lock) {
                return Values.ContainsKey(key);
            }
        }

        public static void DeleteKey(string key) {
            lock (_lock) {
                Values.Remove(key);
            }
        }

        /// <summary>
        /// Only this call writes the file here; Unity also writes preferences to disk when the
        /// application quits.
        /// </summary>
        public static void Save() {
            lock (_lock) {
                try {
                    File.WriteAllText(FilePath, JsonSerializer.Serialize(Values));
                } catch (Exception e) {
                    Debug.LogWarning("Could not save preferences: " + e.Message);
                }
            }
        }

        private static void Set(string key, string raw) {
            lock (_lock) {
                Values[key] = raw;
            }
        }

        private static string Get(string key) {
            lock (_lock) {
                return Values.TryGetValue(key, out string raw) ? raw : null;
            }
        }
    }
}
