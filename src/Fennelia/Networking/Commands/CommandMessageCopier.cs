/*
 * Copies a message by writing it to JSON with Newtonsoft.Json and reading that JSON back into a
 * new instance of the same runtime type, so sender and receiver never share state. A custom
 * resolver serializes every instance field, private and inherited ones included, and no
 * properties. A converter turns types, reflection members and Unity objects into indexes into a
 * per-call list, so the copy points at the very same instances, while delegates become null. If
 * serializing or reading back throws, the original instance is returned and a warning is logged
 * once per type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Fennelia.Networking.Commands
{
    /// <summary>
    /// Gives the receiving peer its own copy of a request or response, as a network transfer would.
    /// </summary>
    public static class CommandMessageCopier
    {
        /// <summary>
        /// Shared by all threads and guarded by the lock below, so each failing type is warned
        /// about only once per process.
        /// </summary>
        private static readonly HashSet<Type> ReportedTypes = new HashSet<Type>();
        /// <summary>
        /// One resolver instance lets Newtonsoft's per-resolver contract cache be reused by every
        /// copy.
        /// </summary>
        private static readonly FieldsOnlyContractResolver Resolver = new FieldsOnlyContractResolver();

        /// <summary>
        /// Returns a copy of the message and the size of its transfer form in bytes.
        /// </summary>
        public static T Copy<T>(T message, out int byteCount) where T : class
        {
            // Stays 0 for a null message and when serializing throws; if only reading back throws,
            // the size is already set.
            byteCount = 0;

            if (message == null)
            {
                return null;
            }

            // The runtime type, not T, drives both passes, so a message typed as an interface is
            // copied as its concrete class with all its fields.
            Type type = message.GetType();

            try
            {
                // A fresh list per call: the converter fills it while writing and reads the same
                // list while reading back, so indexes stay valid.
                var keptReferences = new List<object>();
                JsonSerializerSettings settings = CreateSettings(keptReferences);
                string json = JsonConvert.SerializeObject(message, type, settings);
                // The size is the UTF-8 byte length of the JSON text; for example {"a":1} counts 7
                // bytes, and non-ASCII characters count more than one.
                byteCount = System.Text.Encoding.UTF8.GetByteCount(json);
                return (T) JsonConvert.DeserializeObject(json, type, settings);
            }
            catch (Exception e)
            {
                lock (ReportedTypes)
                {
                    if (ReportedTypes.Add(type))
                    {
                        UnityEngine.Debug.LogWarning($"[Commands] {type.FullName} is passed without copying: {e.Message}");
                    }
                }

                // On failure the receiver gets the sender's own instance, so changes on one side
                // are seen by the other.
                return message;
            }
        }

        private static JsonSerializerSettings CreateSettings(List<object> keptReferences)
        {
            // Auto type names write $type wherever a field's value differs from its declared type,
            // so interface or base-typed fields come back as their subclasses; preserved
            // references keep shared objects and cycles as one instance; an unknown member in the
            // JSON throws, which ends in the fallback above.
            return new JsonSerializerSettings
            {
                ContractResolver = Resolver,
                TypeNameHandling = TypeNameHandling.Auto,
                PreserveReferencesHandling = PreserveReferencesHandling.Objects,
                ReferenceLoopHandling = ReferenceLoopHandling.Serialize,
                ObjectCreationHandling = ObjectCreationHandling.Replace,
                MissingMemberHandling = MissingMemberHandling.Error,
                Converters = new List<JsonConverter> { new KeepReferenceConverter(keptReferences) }
            };
        }

        /// <summary>
        /// True for objects that must stay the same instance on every peer.
        /// </summary>
        private static bool IsKeptByReference(Type type)
        {
            // Types, delegates and reflection members are never serialized; they travel by
            // reference.
            if (typeof(Type).IsAssignableFrom(type) || typeof(Delegate).IsAssignableFrom(type) || typeof(MemberInfo).IsAssignableFrom(type))
            {
                return true;
            }

            // Compares full names up the base chain, so any subclass of UnityEngine.Object is
            // matched without referencing its type.
            for (Type t = type; t != null; t = t.BaseType)
            {
                if (t.FullName == "UnityEngine.Object")
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Writes a kept object as its index in a per-copy list and reads the same instance back;
        /// delegates are written as null.
        /// </summary>
        private class KeepReferenceConverter : JsonConverter
        {
            private readonly List<object> _kept;

            public KeepReferenceConverter(List<object> kept)
            {
                _kept = kept;
            }

            public override bool CanConvert(Type objectType)
            {
                return IsKeptByReference(objectType);
            }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                if (value is Delegate)
                {
                    writer.WriteNull();
                    return;
                }

                // Each occurrence adds a new entry: the first kept object is written as 0, the
                // next as 1; an object met twice gets two indexes that both read back as the same
                // instance.
                _kept.Add(value);
                writer.WriteValue(_kept.Count - 1);
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                // A delegate was written as null, so it reads back as null.
                if (reader.TokenType == JsonToken.Null)
                {
                    return null;
                }

                // Newtonsoft reads JSON integers as Int64, hence the conversion before indexing
                // the list.
                int index = Convert.ToInt32(reader.Value);
                return _kept[index];
            }
        }

        /// <summary>
        /// Serializes the instance fields and no properties; an object its constructor already made is
        /// filled in place.
        /// </summary>
        private class FieldsOnlyContractResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                var members = new List<MemberInfo>();

                // Walks from the type itself up to, but not including, object; DeclaredOnly takes
                // each class's own fields once, private fields of base classes included.
                for (Type t = objectType; t != null && t != typeof(object); t = t.BaseType)
                {
                    foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        // Delegates and get-only auto-properties are the constructor's to set.
                        if (!field.IsDefined(typeof(NonSerializedAttribute), false) && !typeof(Delegate).IsAssignableFrom(field.FieldType) &&
                            !(field.IsInitOnly && field.IsDefined(typeof(CompilerGeneratedAttribute), false)))
                        {
                            members.Add(field);
                        }
                    }
                }

                return members;
            }

            protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
            {
                // Every field is forced readable, writable and not ignored, so private and
                // read-only fields are written and restored as well.
                IList<JsonProperty> properties = GetSerializableMembers(type)
                    .Select(member =>
                    {
                        JsonProperty property = CreateProperty(member, memberSerialization);
                        property.Readable = true;
                        property.Writable = true;
                        property.Ignored = false;
                        property.ShouldSerialize = null;
                        // Collections are replaced, so a list a constructor already filled is not
                        // appended to twice; other objects made by the constructor are filled in
                        // place.
                        property.ObjectCreationHandling = typeof(IEnumerable).IsAssignableFrom(property.PropertyType) ? ObjectCreationHandling.Replace : ObjectCreationHandling.Reuse;
                        // Fields of base classes can share a name with a field of a subclass.
                        property.PropertyName = member.DeclaringType == type ? member.Name : member.DeclaringType.Name + "." + member.Name;
                        return property;
                    })
                    .ToList();

                return properties;
            }

            protected override JsonObjectContract CreateObjectContract(Type objectType)
            {
                JsonObjectContract contract = base.CreateObjectContract(objectType);

                // Interfaces and abstract types keep Newtonsoft's contract; their concrete type
                // comes from $type.
                if (!objectType.IsInterface && !objectType.IsAbstract)
                {
                    // Clearing the override creator keeps Newtonsoft from choosing a constructor
                    // with parameters.
                    contract.OverrideCreator = null;
                    ConstructorInfo constructor = objectType.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
                    // Uses the parameterless constructor of any visibility; a type without one is
                    // created uninitialized, so no constructor or field initializer runs and its
                    // fields come from the JSON alone.
                    contract.DefaultCreator = () => constructor != null ? constructor.Invoke(null) : RuntimeHelpers.GetUninitializedObject(objectType);
                    contract.DefaultCreatorNonPublic = false;
                }

                return contract;
            }
        }
    }
}
