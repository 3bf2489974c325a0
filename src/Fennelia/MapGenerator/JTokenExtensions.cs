using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Unity.Mathematics;

namespace Fennelia.MapGenerator
{
    /// <summary>
    /// Reads the optional fields of the generator's JSON layouts and blueprints.
    /// </summary>
    public static class JTokenExtensions
    {
        /// <summary>
        /// The value under the key, or defaultValue when it is missing.
        /// </summary>
        public static T TryGetValue<T>(this JToken token, string key, T defaultValue)
        {
            return token.TryGetValue(key, out T value) ? value : defaultValue;
        }

        /// <summary>
        /// False, with the type's default, when the key is missing.
        /// </summary>
        public static bool TryGetValue<T>(this JToken token, string key, out T value)
        {
            return TryConvert(GetChild(token, key), out value);
        }

        /// <summary>
        /// The values under the key: an array gives all its elements, a single value gives one.
        /// Missing gives a one-element array holding defaultValue.
        /// </summary>
        public static T[] TryGetValues<T>(this JToken token, string key, T defaultValue)
        {
            return token.TryGetValues(key, out T[] values) ? values : new[] { defaultValue };
        }

        /// <summary>
        /// False, with null, when the key is missing or one of its elements does not convert.
        /// </summary>
        public static bool TryGetValues<T>(this JToken token, string key, out T[] values)
        {
            values = null;
            var child = GetChild(token, key);
            if (child == null)
            {
                return false;
            }

            if (!(child is JArray array))
            {
                if (!TryConvert(child, out T single))
                {
                    return false;
                }

                values = new[] { single };
                return true;
            }

            var result = new T[array.Count];
            for (int i = 0; i < array.Count; i++)
            {
                if (!TryConvert(array[i], out result[i]))
                {
                    return false;
                }
            }

            values = result;
            return true;
        }

        /// <summary>
        /// Enum names (any case) or numbers under the key, as a single value or an array.
        /// </summary>
        public static TEnum[] TryGetEnumValues<TEnum>(this JToken token, string key, TEnum defaultValue) where TEnum : struct, Enum
        {
            if (!token.TryGetValues(key, out string[] names))
            {
                return new[] { defaultValue };
            }

            var result = new TEnum[names.Length];
            for (int i = 0; i < names.Length; i++)
            {
                result[i] = Enum.TryParse(names[i], true, out TEnum parsed) ? parsed : defaultValue;
            }

            return result;
        }

        /// <summary>
        /// An int under the key, where true reads as 1 and false as 0. Missing gives defaultValue.
        /// </summary>
        public static int TryGetIntOrBoolAsIntValue(this JToken token, string key, int defaultValue)
        {
            var child = GetChild(token, key);
            if (child != null && child.Type == JTokenType.Boolean)
            {
                return child.Value<bool>() ? 1 : 0;
            }

            return TryConvert(child, out int value) ? value : defaultValue;
        }

        /// <summary>
        /// A pair under the key: a single number n gives (n, n), an array gives its first two
        /// numbers (one number is used for both). Missing gives (defaultValue, defaultValue).
        /// </summary>
        public static float2 TryGetFloat2(this JToken token, string key, float defaultValue)
        {
            return token.TryGetFloat2(key, out var value) ? value : new float2(defaultValue, defaultValue);
        }

        public static bool TryGetFloat2(this JToken token, string key, out float2 value)
        {
            value = default;
            if (!token.TryGetValues(key, out float[] values) || values.Length == 0)
            {
                return false;
            }

            value = new float2(values[0], values[values.Length > 1 ? 1 : 0]);
            return true;
        }

        /// <summary>
        /// A whole-number pair under the key, read like TryGetFloat2.
        /// </summary>
        public static int2 TryGetInt2(this JToken token, string key, int defaultValue)
        {
            if (!token.TryGetValues(key, out int[] values) || values.Length == 0)
            {
                return new int2(defaultValue, defaultValue);
            }

            return new int2(values[0], values[values.Length > 1 ? 1 : 0]);
        }

        private static JToken GetChild(JToken token, string key)
        {
            if (!(token is JObject obj) || !obj.TryGetValue(key, out var child) || child.Type == JTokenType.Null)
            {
                return null;
            }

            return child;
        }

        private static bool TryConvert<T>(JToken token, out T value)
        {
            value = default;
            if (token == null || token.Type == JTokenType.Null)
            {
                return false;
            }

            try
            {
                value = token.ToObject<T>();
                return true;
            }
            catch (Exception e) when (e is JsonException || e is FormatException || e is InvalidCastException || e is OverflowException || e is ArgumentException)
            {
                value = default;
                return false;
            }
        }
    }
}
