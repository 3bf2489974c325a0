/*
 * Applies saved per-entity overrides onto the live component data of a map entity state. Each
 * serialized entry names a component type by its assembly-qualified name and carries JSON. The
 * type is resolved, the matching component is found on the state, and top-level JSON properties
 * are written over the public instance fields of the same name. An entry whose type or component
 * can't be found is logged and skipped.
 */
using System;
using UnityEngine;
using Newtonsoft.Json.Linq;
using System.Runtime.CompilerServices;
using System.Reflection;
using Fennelia.Utilities;
using UnityEngine.Rendering;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Map;

namespace SongsOfConquest.Common.Entities
{
    public class MapEntityComponentOverridableDataCopyUtilities
    {
        public static void CopyOverridableData(SerializedOverrideableData[] data, IMapEntityState state)
        {
            if (data == null)
            {
                return;
            }

            foreach (var overridableData in data)
            {
                CopyOverridableData(overridableData, state);
            }
        }

        public static void CopyOverridableData(SerializedOverrideableData data, IMapEntityState state)
        {
            var type = Type.GetType(data.AssemblyQualifiedName);
            if (type == null)
            {
                UnityEngine.Debug.LogError($"Could not find type {data.AssemblyQualifiedName}");
                return;
            }

            // GetComponentData(Type) matches by assignability, so the first component whose type
            // is the named type or derives from it receives the data.
            var cachedComponent = state.GetComponentData(type);
            if (cachedComponent == null)
            {
                UnityEngine.Debug.LogError($"Could not find component {type} on map entity {state.Id}");
                return;
            }

            CustomFromJsonOverwrite(data.Json, cachedComponent);
        }

        private static void CustomFromJsonOverwrite(string json, object component)
        {
            var obj = JObject.Parse(json);

            foreach (var field in component.GetType()
                         .GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                if (!Attribute.IsDefined(field, typeof(DontCopyAttribute)))
                {
                    // Fields absent from the JSON keep their current values, so an override
                    // changes only what it lists; fields marked DontCopy are never written.
                    if (obj.TryGetValue(field.Name, out var objField))
                        field.SetValue(component, objField.ToObject(field.FieldType));
                }
            }
        }
    }
}
