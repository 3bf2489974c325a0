using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Fennelia.GameConfig
{
    /// <summary>
    /// Remote config documents read from the local file assets/config/remoteconfig.json: each
    /// top-level property is one document. Nothing is fetched over a network.
    /// </summary>
    public class LocalRemoteConfigProvider : IRemoteConfigProvider
    {
        public const string FileName = "remoteconfig.json";

        private JObject _documents;

        public event Action OnChanged;

        public LocalRemoteConfigProvider()
        {
            _documents = Read();
        }

        public IEnumerable<string> GetKeys()
        {
            // ToList snapshots the names, so a later Reload does not change a list already
            // returned.
            return _documents.Properties().Select(p => p.Name).ToList();
        }

        public string GetJson(string key, string defaultValue)
        {
            // A null key, a missing key or a JSON null gives defaultValue.
            if (key == null || !_documents.TryGetValue(key, out var token) || token.Type == JTokenType.Null)
            {
                return defaultValue;
            }

            // String documents are returned unquoted. Anything else comes back as compact JSON,
            // such as {"a":1}.
            return token.Type == JTokenType.String ? (string)token : token.ToString(Formatting.None);
        }

        public void Reload(Action onComplete)
        {
            // OnChanged fires before onComplete even when the file is missing or invalid, in which
            // case no documents remain.
            _documents = Read();
            OnChanged?.Invoke();
            onComplete?.Invoke();
        }

        private static JObject Read()
        {
            var text = ConfigFiles.ReadText(FileName);
            if (text == null)
            {
                return new JObject();
            }

            try
            {
                return JObject.Parse(text);
            }
            catch (JsonReaderException exception)
            {
                UnityEngine.Debug.LogError($"Remote config file {FileName} is not a JSON object: {exception.Message}");
                return new JObject();
            }
        }
    }
}
