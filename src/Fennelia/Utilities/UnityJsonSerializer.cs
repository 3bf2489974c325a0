/*
 * Serializes to and from JSON with Newtonsoft.Json but picks members the way the engine's
 * serializer does: only fields, public or marked SerializeField or SerializeReference, gathered
 * from the whole inheritance chain. Each object contract fills null strings, arrays, lists and
 * serializable classes before writing and after reading. It then calls the engine's serialization
 * callbacks when the type implements them. A type without a usable constructor is created
 * uninitialized, so no constructor or field initializer runs before its fields are read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using UnityEngine;

namespace Fennelia.Utilities
{
    /// <summary>
    /// JSON serialization through Newtonsoft.Json with the engine's serialization rules.
    /// </summary>
    public class UnityJsonSerializer : IJsonSerializer
    {
        /// <summary>
        /// Auto writes a type name only where the runtime type differs from the declared one, so
        /// polymorphic fields read back as their real type. Replace makes reading build new
        /// collections and objects instead of adding to ones a constructor already made.
        /// </summary>
        private readonly JsonSerializerSettings _settings = new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.Auto,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            ContractResolver = new EngineRulesContractResolver(),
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

        private class EngineRulesContractResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                var members = new List<MemberInfo>();
                // Walks from the given type up through its base types and stops before object.
                // DeclaredOnly gives each field only to the type that declares it, so a private
                // field of a base class is found exactly once.
                for (var type = objectType; type != null && type != typeof(object); type = type.BaseType)
                {
                    foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        // Readonly, NonSerialized and delegate fields are skipped. A non-public
                        // field counts only when it carries SerializeField or SerializeReference.
                        if (!field.IsNotSerialized && !field.IsInitOnly && !typeof(Delegate).IsAssignableFrom(field.FieldType) &&
                            (field.IsPublic || field.IsDefined(typeof(SerializeField), true) || field.IsDefined(typeof(SerializeReference), true)))
                        {
                            members.Add(field);
                        }
                    }
                }
                return members;
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var property = base.CreateProperty(member, memberSerialization);
                // Without this, private fields would be left out of reading and writing; the
                // member list above already limits what is included.
                property.Readable = true;
                property.Writable = true;
                return property;
            }

            protected override JsonObjectContract CreateObjectContract(Type objectType)
            {
                var contract = base.CreateObjectContract(objectType);
                // SerializeReference fields are left out of null filling, so a null there stays
                // null.
                var fields = GetSerializableMembers(objectType).OfType<FieldInfo>().Where(f => !f.IsDefined(typeof(SerializeReference), true)).ToArray();
                contract.OnDeserializedCallbacks.Add((value, context) => FillNulls(value, fields));
                contract.OnSerializingCallbacks.Add((value, context) => FillNulls(value, fields));
                // A constructor taking an engine object, which JSON cannot carry, is not called.
                if (contract.DefaultCreator == null && contract.OverrideCreator == null && !objectType.IsAbstract &&
                    (contract.CreatorParameters.Count == 0 || contract.CreatorParameters.Any(p => typeof(UnityEngine.Object).IsAssignableFrom(p.PropertyType))))
                {
                    // GetUninitializedObject runs no constructor or field initializer, so the
                    // fields hold zeros and nulls until the JSON and FillNulls set them.
                    contract.DefaultCreator = () => RuntimeHelpers.GetUninitializedObject(objectType);
                }
                if (typeof(ISerializationCallbackReceiver).IsAssignableFrom(objectType))
                {
                    // These callbacks are added after FillNulls, so OnBeforeSerialize and
                    // OnAfterDeserialize see the filled fields.
                    contract.OnSerializingCallbacks.Add((value, context) => ((ISerializationCallbackReceiver)value).OnBeforeSerialize());
                    contract.OnDeserializedCallbacks.Add((value, context) => ((ISerializationCallbackReceiver)value).OnAfterDeserialize());
                }
                return contract;
            }

            // As the engine reads and writes them, strings, arrays, lists and serializable classes are never null.
            private static void FillNulls(object value, FieldInfo[] fields)
            {
                foreach (var field in fields)
                {
                    var type = field.FieldType;
                    // Only null fields are touched; a value already present, even an empty one, is
                    // kept.
                    if (field.GetValue(value) != null)
                    {
                        continue;
                    }

                    if (type == typeof(string))
                    {
                        field.SetValue(value, string.Empty);
                    }
                    else if (type.IsArray)
                    {
                        field.SetValue(value, Array.CreateInstance(type.GetElementType(), 0));
                    }
                    else if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) ||
                             type.IsClass && !type.IsAbstract && type.IsDefined(typeof(SerializableAttribute), false) && !typeof(UnityEngine.Object).IsAssignableFrom(type))
                    {
                        // Picks the first constructor whose parameters are all optional, a
                        // parameterless one included, and calls it with their default values. When
                        // there is no such constructor, the field stays null.
                        var constructor = type.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                            .FirstOrDefault(c => c.GetParameters().All(p => p.IsOptional));
                        if (constructor != null)
                        {
                            field.SetValue(value, constructor.Invoke(constructor.GetParameters().Select(p => p.DefaultValue).ToArray()));
                        }
                    }
                }
            }
        }
    }
}
