/*
 * Stores per-component field overrides for a map entity and moves them between live component
 * objects and the entity format. Each entry is keyed by the component object's assembly-qualified
 * type name plus a field name, and holds a serialized value and an IsOverridden flag.
 * OverrideDataWithComponent writes a component's instance fields into the format.
 * PopulateOverridableData reads overridden entries back onto a component. PurgeUnsetFields strips
 * entries whose flag is false, then removes any component left with no fields.
 */
namespace SongsOfConquest.Common.Map
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Fennelia.Utilities;
    using SongsOfConquest.Common.Entities;
    using UnityEngine;

    public static class MapEntityFormatExtensions
    {
        /// <summary>
        /// Builds a new instance by writing the map to JSON and parsing it back, so the result
        /// holds only what the given serializer writes and reads.
        /// </summary>
        public static MapEntityFormat Copy(this MapEntityFormat map, IJsonSerializer jsonSerializer)
        {
            return jsonSerializer.FromJson<MapEntityFormat>(jsonSerializer.ToJson(map));
        }

        /// <summary>
        /// Assigns each stored value flagged as overridden onto the matching instance field of
        /// componentData. Components deriving from AbstractMapEntityComponentOverridableData then
        /// report follow-up changes, which are written back into the format.
        /// </summary>
        public static void PopulateOverridableData(this MapEntityFormat mapEntityFormat, IObjectSerializer objectSerializer, IMapEntityComponentOverridableData componentData)
        {
            var componentDataType = componentData.GetType();
            // The assembly-qualified name includes the assembly name and version, so entries
            // stored under one name are not found once either changes.
            var componentTypeName = componentDataType.AssemblyQualifiedName;

            // Loop over any instance fields and attempt to populate the entityFormat.
            foreach (var fieldInfo in componentDataType.GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance))
            {
                if (GetFieldOverridden(mapEntityFormat, componentTypeName, fieldInfo.Name))
                {
                    var value = GetFieldValue(mapEntityFormat, componentTypeName, fieldInfo.Name, objectSerializer);
                    // If value is null (may be because our assembly type is broken after script reload in editor) don't attempt to set.
                    if (value != null)
                    {
                        try
                        {
                            fieldInfo.SetValue(componentData, value);
                        }
                        catch(Exception e)
                        {
                            // A value of the wrong type for the field makes SetValue throw, and
                            // the loop stops at that field.
                            throw new ArgumentException($"Unable to override {fieldInfo.Name} into {value}: {e.Message}");
                        }
                    }
                }
            }

            if (componentData is AbstractMapEntityComponentOverridableData abstractMapEntityComponentOverridableData)
            {
                abstractMapEntityComponentOverridableData.OnPopulated(out MapEntityFormatComponentFieldChangeSet[] overrides);
                foreach (var change in overrides)
                {
                    // SetField always marks an entry as overridden, so SetFieldOverridden must run
                    // after it to apply the change's own flag. In the reverse order, a change with
                    // IsOverridden false would end up true.
                    mapEntityFormat.SetField(componentTypeName, change.Identifier, change.Value, objectSerializer);
                    mapEntityFormat.SetFieldOverridden(componentTypeName, change.Identifier, change.IsOverridden);
                }
            }
        }

        /// <summary>
        /// Records every instance field of componentData as overridden with its current value,
        /// creating entries as needed. A failing field is logged and skipped, whereas
        /// PopulateOverridableData throws.
        /// </summary>
        public static void OverrideDataWithComponent(this MapEntityFormat mapEntityFormat, IObjectSerializer objectSerializer, IMapEntityComponentOverridableData componentData)
        {
            var componentDataType = componentData.GetType();
            var componentTypeName = componentDataType.AssemblyQualifiedName;

            // Loop over any instance fields and update the entityFormat.
            foreach (var fieldInfo in componentDataType.GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance))
            {
                try
                {
                    mapEntityFormat.SetFieldOverridden(componentTypeName, fieldInfo.Name, true);
                    mapEntityFormat.SetField(componentTypeName, fieldInfo.Name, fieldInfo.GetValue(componentData), objectSerializer);
                }
                catch (Exception e)
                {
                    Debug.LogError($"Unable to override {fieldInfo.Name} with values from component: {e.Message}");
                }
            }
        }

        /// <summary>
        /// Finds or creates the component entry and then the field entry, stores the serialized
        /// value and sets IsOverridden to true on both paths. SingleOrDefault throws if two
        /// components or two fields share an identifier.
        /// </summary>
        public static void SetField(this MapEntityFormat entityFormat, string componentIdentifier, string fieldIdentifier, object value, IObjectSerializer objectSerializer)
        {
            var component = entityFormat.Components.SingleOrDefault(x => x.Identifier == componentIdentifier);
            if (component == null)
            {
                component = new MapEntityFormatComponent
                {
                    Identifier = componentIdentifier
                };
                entityFormat.Components.Add(component);
            }

            var field = component.Fields.SingleOrDefault(x => x.Identifier == fieldIdentifier);
            if (field == null)
            {
                field = new MapEntityFormatComponentField
                {
                    Identifier = fieldIdentifier,
                    Value = objectSerializer.Serialize(value),
                    IsOverridden = true
                };
                component.Fields.Add(field);
            }
            else
            {
                field.Value = objectSerializer.Serialize(value);
                field.IsOverridden = true;
            }
        }

        /// <summary>
        /// Returns null when the component or field entry is missing, which PopulateOverridableData
        /// treats as nothing to assign. Otherwise the result's runtime type is whatever the
        /// serializer produces for object.
        /// </summary>
        public static object GetFieldValue(this MapEntityFormat entityFormat, string componentIdentifier, string fieldIdentifier, IObjectSerializer objectSerializer)
        {
            var component = entityFormat.Components.SingleOrDefault(x => x.Identifier == componentIdentifier);
            var field = component?.Fields.SingleOrDefault(x => x.Identifier == fieldIdentifier);
            if (field != null)
            {
                return objectSerializer.Deserialize<object>(field.Value);
            }
            return null;
        }

        /// <summary>
        /// A missing entry counts as not overridden.
        /// </summary>
        public static bool GetFieldOverridden(this MapEntityFormat entityFormat, string componentIdentifier, string fieldIdentifier)
        {
            var component = entityFormat.Components.SingleOrDefault(x => x.Identifier == componentIdentifier);
            var field = component?.Fields.SingleOrDefault(x => x.Identifier == fieldIdentifier);
            if (field != null)
            {
                return field.IsOverridden;
            }
            return false;
        }

        /// <summary>
        /// Only changes an existing entry and never creates one, so for a new field it has no
        /// effect until SetField has run.
        /// </summary>
        public static void SetFieldOverridden(this MapEntityFormat entityFormat, string componentIdentifier, string fieldIdentifier, bool value)
        {
            var component = entityFormat.Components.SingleOrDefault(x => x.Identifier == componentIdentifier);
            var field = component?.Fields.SingleOrDefault(x => x.Identifier == fieldIdentifier);
            if (field == null)
            {
                return;
            }
            field.IsOverridden = value;
        }

        public static void PurgeUnsetFields(this MapEntityFormat entityFormat)
        {
            // Loop through components and remove ones that don't have overridden fields
            var componentIndex = 0;
            // The index advances only when nothing is removed, because RemoveAt shifts the next
            // component into the current slot. A component that had no fields to begin with is
            // removed as well.
            while (componentIndex < entityFormat.Components.Count)
            {
                var component = entityFormat.Components[componentIndex];
                PurgeUnsetFields(component.Fields);
                if (component.Fields.Count == 0)
                {
                    Debug.Log($"Purged empty component {component.Identifier}");
                    entityFormat.Components.RemoveAt(componentIndex);
                }
                else
                {
                    componentIndex++;
                }
            }
        }

        private static void PurgeUnsetFields(IList<MapEntityFormatComponentField> fields)
        {
            // Loop through fields and remove non-overridden
            var fieldIndex = 0;
            // With fields A (overridden), B and C (both not overridden): index 0 keeps A and moves
            // to 1. B is removed and C slides into index 1. C is then removed, and the loop ends
            // with Count 1.
            while (fieldIndex < fields.Count)
            {
                var field = fields[fieldIndex];
                if (field.IsOverridden)
                {
                    fieldIndex++;
                }
                else
                {
                    Debug.Log($"Purged non-overridden field {field.Identifier}");
                    fields.RemoveAt(fieldIndex);
                }
            }
        }
    }
}
