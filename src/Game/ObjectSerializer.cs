/*
 * Wraps a value's JSON together with the name of its runtime type, so Deserialize can rebuild that
 * exact type and cast it to the requested one. Both Serialize overloads build the wrapper through
 * Wrap. Deserialize parses the wrapper, resolves the type name with Type.GetType, and hands the
 * inner JSON to the injected serializer.
 */
using System;
using Fennelia.Utilities;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SongsOfConquest
{
    /// <summary>
    /// Writes {"type": assembly-qualified type name, "value": the value's JSON}. A null value is
    /// written as a null type and value and read back as default.
    /// </summary>
    public class ObjectSerializer : IObjectSerializer
    {
        private const string TypeField = "type";
        private const string ValueField = "value";

        private readonly IJsonSerializer _jsonSerializer;

        public ObjectSerializer(IJsonSerializer jsonSerializer)
        {
            _jsonSerializer = jsonSerializer;
        }

        public string Serialize(object value)
        {
            if (value == null)
            {
                return Wrap(null, "null");
            }

            // GetType records the runtime type, so a value passed as an interface comes back as
            // its concrete class.
            return Wrap(value.GetType(), _jsonSerializer.ToJson(value));
        }

        public string Serialize(Type type, string json)
        {
            // An empty json becomes the JSON null literal, since JToken.Parse would throw on empty
            // text.
            return Wrap(type, string.IsNullOrEmpty(json) ? "null" : json);
        }

        public T Deserialize<T>(string serialized)
        {
            if (string.IsNullOrEmpty(serialized))
            {
                return default;
            }

            var wrapper = JObject.Parse(serialized);
            var typeName = (string)wrapper[TypeField];
            var valueToken = wrapper[ValueField];
            // A null type or value, as written for a null input, gives default instead of an
            // error.
            if (typeName == null || valueToken == null || valueToken.Type == JTokenType.Null)
            {
                return default;
            }

            // The name has the form "FullName, AssemblyName" that Wrap writes; a name that does
            // not resolve raises a JsonSerializationException.
            var type = Type.GetType(typeName, false);
            if (type == null)
            {
                throw new JsonSerializationException($"Unknown serialized type {typeName}");
            }

            var value = _jsonSerializer.FromJson(valueToken.ToString(Formatting.None), type);
            // Throws when the stored object cannot be cast to T.
            return (T)value;
        }

        private static string Wrap(Type type, string json)
        {
            // Only the full name and simple assembly name are written, with no assembly version or
            // culture.
            var wrapper = new JObject
            {
                [TypeField] = type != null ? $"{type.FullName}, {type.Assembly.GetName().Name}" : null,
                [ValueField] = JToken.Parse(json),
            };
            return wrapper.ToString(Formatting.None);
        }
    }
}
