// Stand-in for the game engine's UnityEngine API: JSON of the serialized fields (public and [SerializeField]) of an object.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.Json;
using UnityEngine.Internal;

namespace UnityEngine {
    /// <summary>
    /// ToJson walks the serialized fields by reflection into a Utf8JsonWriter, and
    /// FromJsonOverwrite parses with JsonDocument and sets fields back through ReadFields and
    /// TryRead; writing and reading both stop nesting at a depth of ten.
    /// </summary>
    public static class JsonUtility {
        private const int MaxDepth = 10;

        public static string ToJson(object obj) => ToJson(obj, false);

        public static string ToJson(object obj, bool prettyPrint) {
            if (obj == null) {
                return string.Empty;
            }
            using (var stream = new MemoryStream()) {
                using (var writer = new Utf8JsonWriter(stream, new JsonWriterOptions { Indented = prettyPrint, Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping })) {
                    WriteObject(writer, obj, 0);
                }
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));

        public static object FromJson(string json, Type type) {
            if (string.IsNullOrEmpty(json)) {
                return null;
            }
            if (typeof(Object).IsAssignableFrom(type) && !typeof(ScriptableObject).IsAssignableFrom(type)) {
                throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            }
            // Unity's FromJson refuses ScriptableObject types and asks for FromJsonOverwrite
            // instead; this creates the instance and fills it.
            object instance = typeof(ScriptableObject).IsAssignableFrom(type)
                ? ScriptableObject.CreateInstance(type)
                : ObjectCloner.CreateInstance(type);
            FromJsonOverwrite(json, instance);
            return instance;
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite) {
            if (string.IsNullOrEmpty(json)) {
                return;
            }
            if (objectToOverwrite == null) {
                throw new ArgumentNullException(nameof(objectToOverwrite));
            }
            using (JsonDocument doc = JsonDocument.Parse(json, new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip })) {
                if (doc.RootElement.ValueKind != JsonValueKind.Object) {
                    throw new ArgumentException("JSON parse error: the root must be an object.");
                }
                ReadFields(doc.RootElement, objectToOverwrite, 0);
            }
        }

        private const string TypeProperty = "$type";

        // The engine writes its integer vectors and rects by their public names: {"x", "y"}, {"x", "y", "width", "height"}.
        private static string NameOf(FieldInfo f) =>
            f.DeclaringType == typeof(Vector2Int) || f.DeclaringType == typeof(RectInt) || f.DeclaringType == typeof(Rect)
                ? f.Name.Replace("Min", "").Substring(2).ToLowerInvariant() : f.Name;

        private static void WriteObject(Utf8JsonWriter writer, object obj, int depth) {
            WriteObject(writer, obj, depth, false);
        }

        // Objects whose concrete type can't be known from the declared type carry a "$type" entry.
        private static void WriteObject(Utf8JsonWriter writer, object obj, int depth, bool writeType) {
            if (obj is ISerializationCallbackReceiver receiver) {
                receiver.OnBeforeSerialize();
            }
            writer.WriteStartObject();
            if (writeType) {
                Type t = obj.GetType();
                writer.WriteString(TypeProperty, t.FullName + ", " + t.Assembly.GetName().Name);
            }
            foreach (FieldInfo f in SerializationRules.GetSerializedFields(obj.GetType())) {
                writer.WritePropertyName(NameOf(f));
                WriteValue(writer, f.GetValue(obj), f.FieldType, depth + 1);
            }
            writer.WriteEndObject();
        }

        private static void WriteValue(Utf8JsonWriter writer, object value, Type declared, int depth) {
            Type type = value?.GetType() ?? declared;
            if (value == null) {
                if (type == typeof(string)) {
                    writer.WriteStringValue(string.Empty);
                } else if (typeof(Object).IsAssignableFrom(type)) {
                    writer.WriteStartObject();
                    writer.WriteNumber("instanceID", 0);
                    writer.WriteEndObject();
                } else if (type.IsArray || IsList(type)) {
                    writer.WriteStartArray();
                    writer.WriteEndArray();
                } else if (depth <= MaxDepth && SerializationRules.IsSerializableType(type) && !type.IsAbstract && !type.IsInterface) {
                    WriteObject(writer, ObjectCloner.CreateInstance(type), depth);
                } else {
                    writer.WriteNullValue();
                }
                return;
            }
            switch (value) {
                case string s:
                    writer.WriteStringValue(s);
                    return;
                case bool b:
                    writer.WriteBooleanValue(b);
                    return;
                case Enum e:
                    writer.WriteNumberValue(Convert.ToInt64(e, CultureInfo.InvariantCulture));
                    return;
                case float f:
                    writer.WriteNumberValue(f);
                    return;
                case double d:
                    writer.WriteNumberValue(d);
                    return;
                case decimal m:
                    writer.WriteNumberValue(m);
                    return;
                case char c:
                    writer.WriteNumberValue(c);
                    return;
                case ulong ul:
                    writer.WriteNumberValue(ul);
                    return;
                case Object o:
                    writer.WriteStartObject();
                    writer.WriteNumber("instanceID", o.GetInstanceID());
                    writer.WriteEndObject();
                    return;
            }
            if (type.IsPrimitive) {
                writer.WriteNumberValue(Convert.ToInt64(value, CultureInfo.InvariantCulture));
                return;
            }
            if (value is IList list && (type.IsArray || IsList(type))) {
                writer.WriteStartArray();
                Type elementType = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                if (depth <= MaxDepth) {
                    foreach (object item in list) {
                        WriteValue(writer, item, elementType, depth + 1);
                    }
                }
                writer.WriteEndArray();
                return;
            }
            if (depth > MaxDepth) {
                writer.WriteNullValue();
                return;
            }
            // Unity writes a plain field by its declared type only, so a subclass's extra fields
            // are lost there, whereas here the $type entry keeps them.
            WriteObject(writer, value, depth, !type.IsValueType && type != declared);
        }

        private static bool IsList(Type type) => type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>);

        private static void ReadFields(JsonElement element, object target, int depth) {
            foreach (FieldInfo f in SerializationRules.GetSerializedFields(target.GetType())) {
                if (!element.TryGetProperty(NameOf(f), out JsonElement prop)) {
                    continue;
                }
                object existing = f.GetValue(target);
                if (TryRead(prop, f.FieldType, existing, depth + 1, out object value)) {
                    f.SetValue(target, value);
                }
            }
            if (target is ISerializationCallbackReceiver receiver) {
                receiver.OnAfterDeserialize();
            }
        }

        private static bool TryRead(JsonElement e, Type type, object existing, int depth, out object value) {
            value = null;
            try {
                if (type == typeof(string)) {
                    value = e.ValueKind == JsonValueKind.String ? e.GetString() : e.ValueKind == JsonValueKind.Null ? null : e.GetRawText();
                    return true;
                }
                if (type == typeof(bool)) {
                    value = e.ValueKind == JsonValueKind.True || (e.ValueKind == JsonValueKind.Number && e.GetDouble() != 0.0);
                    return e.ValueKind == JsonValueKind.True || e.ValueKind == JsonValueKind.False || e.ValueKind == JsonValueKind.Number;
                }
                if (type.IsEnum) {
                    if (e.ValueKind == JsonValueKind.Number) {
                        value = Enum.ToObject(type, e.GetInt64());
                        return true;
                    }
                    if (e.ValueKind == JsonValueKind.String && Enum.TryParse(type, e.GetString(), out object parsed)) {
                        value = parsed;
                        return true;
                    }
                    return false;
                }
                if (type.IsPrimitive || type == typeof(decimal)) {
                    if (e.ValueKind != JsonValueKind.Number && e.ValueKind != JsonValueKind.String) {
                        return false;
                    }
                    string text = e.ValueKind == JsonValueKind.String ? e.GetString() : e.GetRawText();
                    if (type == typeof(char)) {
                        value = (char)int.Parse(text, CultureInfo.InvariantCulture);
                    } else if (type == typeof(float) || type == typeof(double)) {
                        value = Convert.ChangeType(double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture), type, CultureInfo.InvariantCulture);
                    } else {
                        value = Convert.ChangeType(decimal.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture), type, CultureInfo.InvariantCulture);
                    }
                    return true;
                }
                if (typeof(Object).IsAssignableFrom(type)) {
                    // {"instanceID": n} references cannot be resolved here, so the current value stays.
                    // A string is loaded as a Resources path; an inline object fills a new ScriptableObject.
                    value = existing;
                    if (e.ValueKind == JsonValueKind.Null) {
                        value = null;
                    } else if (e.ValueKind == JsonValueKind.String) {
                        // Loading from Resources and filling an inline ScriptableObject have no
                        // counterpart in Unity's JsonUtility.
                        value = Resources.Load(e.GetString(), type);
                    } else if (e.ValueKind == JsonValueKind.Object && !e.TryGetProperty("instanceID", out _) && typeof(ScriptableObject).IsAssignableFrom(type)) {
                        Type assetType = type;
                        if (e.TryGetProperty(TypeProperty, out JsonElement soType) && soType.ValueKind == JsonValueKind.String) {
                            Type namedAsset = Type.GetType(soType.GetString(), false);
                            if (namedAsset != null && type.IsAssignableFrom(namedAsset)) {
                                assetType = namedAsset;
                            }
                        }
                        if (!assetType.IsAbstract) {
                            ScriptableObject so = existing is ScriptableObject current && current.GetType() == assetType ? current : ScriptableObject.CreateInstance(assetType);
                            ReadFields(e, so, depth);
                            value = so;
                        }
                    }
                    return true;
                }
                if (type.IsArray || IsList(type)) {
                    if (e.ValueKind != JsonValueKind.Array) {
                        return false;
                    }
                    Type elementType = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                    var items = new List<object>();
                    foreach (JsonElement item in e.EnumerateArray()) {
                        TryRead(item, elementType, null, depth + 1, out object v);
                        items.Add(v ?? (elementType.IsValueType ? Activator.CreateInstance(elementType) : null));
                    }
                    if (type.IsArray) {
                        Array array = Array.CreateInstance(elementType, items.Count);
                        for (int i = 0; i < items.Count; i++) {
                            array.SetValue(items[i], i);
                        }
                        value = array;
                    } else {
                        var list = (IList)Activator.CreateInstance(type);
                        foreach (object item in items) {
                            list.Add(item);
                        }
                        value = list;
                    }
                    return true;
                }
                if (e.ValueKind == JsonValueKind.Null && !type.IsValueType) {
                    value = null;
                    return true;
                }
                if (e.ValueKind != JsonValueKind.Object || depth > MaxDepth) {
                    return false;
                }
                Type concrete = type;
                if (e.TryGetProperty(TypeProperty, out JsonElement typeName) && typeName.ValueKind == JsonValueKind.String) {
                    Type named = Type.GetType(typeName.GetString(), false);
                    if (named != null && type.IsAssignableFrom(named)) {
                        concrete = named;
                    }
                }
                if (concrete.IsAbstract || concrete.IsInterface) {
                    return false;
                }
                object target = existing != null && existing.GetType() == concrete ? existing : ObjectCloner.CreateInstance(concrete);
                ReadFields(e, target, depth);
                value = target;
                return true;
            } catch (Exception ex) when (ex is FormatException || ex is OverflowException || ex is InvalidOperationException) {
                return false;
            }
        }
    }
}
