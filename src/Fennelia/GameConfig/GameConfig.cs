using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Fennelia.GameConfig
{
    /// <summary>
    /// Game config read from assets/config/gameconfig.json, with gameconfig.{environment}.json laid
    /// over it when present.
    /// </summary>
    public class GameConfig : IGameConfig
    {
        public const string FileName = "gameconfig.json";

        /// <summary>
        /// Merged over _base in the order added, so later layers win. Initialize drops them all.
        /// </summary>
        private readonly List<JObject> _temporaryLayers = new List<JObject>();
        private JObject _base;
        private JObject _merged;
        private string _environmentName;

        public event Action OnChanged;

        public GameConfig()
        {
            // Has no environment overlay until Initialize.
            _base = LoadBase(null);
            Rebuild();
            // Each new instance replaces the previous one as the singleton.
            GameConfigSingleton.Instance = this;
        }

        public void Initialize(string environmentName)
        {
            _environmentName = environmentName;
            _base = LoadBase(environmentName);
            // Temporary layers do not survive a change of environment.
            _temporaryLayers.Clear();
            Rebuild();
            OnChanged?.Invoke();
        }

        public void ApplyTemporary(string json)
        {
            if (string.IsNullOrWhiteSpace(json))
            {
                return;
            }

            // A parse failure is logged and the layer dropped. Valid JSON that is not an object
            // also fails to parse as a JObject.
            JObject layer;
            try
            {
                layer = JObject.Parse(json);
            }
            catch (JsonReaderException exception)
            {
                UnityEngine.Debug.LogError($"Ignoring game config layer that is not a JSON object: {exception.Message}");
                return;
            }

            _temporaryLayers.Add(layer);
            Rebuild();
            OnChanged?.Invoke();
        }

        /// <summary>
        /// A dotted key builds nested objects in a new layer. For example, key "audio.music.volume"
        /// with value "0.5" becomes {"audio":{"music":{"volume":0.5}}}, so sibling values survive
        /// the merge.
        /// </summary>
        public void SetValue(string key, string value)
        {
            var layer = new JObject();
            var parent = layer;
            var parts = key.Split('.');
            for (int i = 0; i < parts.Length - 1; i++)
            {
                var child = new JObject();
                parent[parts[i]] = child;
                parent = child;
            }

            parent[parts[parts.Length - 1]] = ParseValue(value);
            _temporaryLayers.Add(layer);
            Rebuild();
            OnChanged?.Invoke();
        }

        public string ToJsonString()
        {
            return _merged.ToString(Formatting.None);
        }

        public bool TryGetVip(string userId, out VipInformation vip)
        {
            vip = null;
            // Entries are looked up under "vips" by user id. An empty id or a non-object entry
            // gives false.
            if (string.IsNullOrEmpty(userId) || !(_merged["vips"] is JObject vips) || !(vips[userId] is JObject entry))
            {
                return false;
            }

            vip = entry.ToObject<VipInformation>();
            return vip != null;
        }

        public bool HasValue(string key)
        {
            return Find(key) != null;
        }

        public T GetValue<T>(string key, T defaultValue = default)
        {
            TryGetValue(key, out T value, defaultValue);
            return value;
        }

        /// <summary>
        /// Same as GetValue. It returns the value, not whether it was found.
        /// </summary>
        public T TryGetValue<T>(string key, T defaultValue)
        {
            TryGetValue(key, out T value, defaultValue);
            return value;
        }

        public bool TryGetValue<T>(string key, out T value, T defaultValue = default)
        {
            var token = Find(key);
            // A missing key or an explicit JSON null gives the default and false.
            if (token == null || token.Type == JTokenType.Null)
            {
                value = defaultValue;
                return false;
            }

            try
            {
                value = token.ToObject<T>();
                return true;
            }
            catch (Exception exception) when (exception is JsonException || exception is FormatException || exception is InvalidCastException || exception is ArgumentException)
            {
                UnityEngine.Debug.LogWarning($"Game config value {key} is not a {typeof(T).Name}: {exception.Message}");
                value = defaultValue;
                return false;
            }
        }

        private JToken Find(string key)
        {
            if (string.IsNullOrEmpty(key))
            {
                return null;
            }

            JToken current = _merged;
            // Each dotted segment must name a property of an object, and a step through a
            // non-object gives null. Property names that contain a dot cannot be reached.
            foreach (var part in key.Split('.'))
            {
                if (!(current is JObject obj) || !obj.TryGetValue(part, out current))
                {
                    return null;
                }
            }

            return current;
        }

        private void Rebuild()
        {
            // Deep clone so merging layers never changes _base.
            var merged = (JObject)_base.DeepClone();
            var settings = new JsonMergeSettings
            {
                MergeArrayHandling = MergeArrayHandling.Replace,
                MergeNullValueHandling = MergeNullValueHandling.Merge,
            };
            foreach (var layer in _temporaryLayers)
            {
                merged.Merge(layer, settings);
            }

            _merged = merged;
        }

        /// <summary>
        /// Null becomes JSON null. Text that parses as JSON keeps its type ("5" is a number, "true"
        /// a bool), and anything else is stored as a string.
        /// </summary>
        private static JToken ParseValue(string value)
        {
            if (value == null)
            {
                return JValue.CreateNull();
            }

            try
            {
                return JToken.Parse(value);
            }
            catch (JsonReaderException)
            {
                return new JValue(value);
            }
        }

        private static JObject LoadBase(string environmentName)
        {
            // A missing or unparsable base file gives an empty object.
            var result = ReadObject(FileName) ?? new JObject();
            if (!string.IsNullOrEmpty(environmentName))
            {
                var overlay = ReadObject($"gameconfig.{environmentName}.json");
                if (overlay != null)
                {
                    // Overlay arrays replace base arrays. Overlay nulls are ignored here, unlike
                    // in temporary layers.
                    result.Merge(overlay, new JsonMergeSettings { MergeArrayHandling = MergeArrayHandling.Replace });
                }
            }

            return result;
        }

        private static JObject ReadObject(string fileName)
        {
            var text = ConfigFiles.ReadText(fileName);
            if (text == null)
            {
                return null;
            }

            try
            {
                return JObject.Parse(text);
            }
            catch (JsonReaderException exception)
            {
                UnityEngine.Debug.LogError($"Game config file {fileName} is not a JSON object: {exception.Message}");
                return null;
            }
        }

        public override string ToString() => $"{nameof(GameConfig)} ({_environmentName ?? "default"})";
    }
}
