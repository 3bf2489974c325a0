using System;
using Newtonsoft.Json;

namespace Fennelia.Utilities
{
    /// <summary>
    /// JSON serialization through Newtonsoft.Json. Members typed as an interface or base class
    /// carry their concrete type name, so polymorphic state round-trips.
    /// </summary>
    public class UnityJsonSerializer : IJsonSerializer
    {
        private readonly JsonSerializerSettings _settings = new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.Auto,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            ObjectCreationHandling = ObjectCreationHandling.Replace,
        };

        public string ToJson(object value)
        {
            return JsonConvert.SerializeObject(value, _settings);
        }

        public T FromJson<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json, _settings);
        }

        public object FromJson(string json, Type type)
        {
            return JsonConvert.DeserializeObject(json, type, _settings);
        }

        public void FromJsonOverwrite(string json, object target)
        {
            JsonConvert.PopulateObject(json, target, _settings);
        }
    }
}
