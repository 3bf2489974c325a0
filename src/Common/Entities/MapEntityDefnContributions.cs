using System;
using UnityEngine;

namespace SongsOfConquest.Common.Entities
{
    /// <summary>
    /// Marker attribute that is primarily used to indicate that the underlying data
    /// is not written to the map during the saving process.
    /// Use this when you don't want to write scriptable object data to the save game,
    /// which should be common for data that cannot be modified.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class DontCopyAttribute : Attribute
    { }
    
    /// <summary>
    /// Wrapper to allow a list of overridable data to be collected, mostly for RuntimeMapEntities.
    /// </summary>
    public class SerializedOverrideableDataCollector
    {
        private readonly IMapEntity _entity;

        private System.Collections.Generic.List<SerializedOverrideableData> _data =
            new System.Collections.Generic.List<SerializedOverrideableData>();

        public SerializedOverrideableDataCollector(IMapEntity entity)
        {
            _entity = entity ?? throw new ArgumentNullException(nameof(entity));
        }

        /// <summary>
        /// Serializes the entity's overridable data of type T to JSON and keeps it with its
        /// assembly-qualified type name, so it can be read back later.
        /// </summary>
        public void Add<T>() where T : class, IMapEntityComponentOverridableData
        {
            var overridableData = _entity.GetComponentOverridableData<T>();
            // Missing data is logged and skipped, so Compile can return fewer entries than Add was
            // called.
            if (overridableData == null)
            {
                Debug.LogWarning($"Unable to find overridable data of type {typeof(T)} on entity with blueprint {_entity.BlueprintId}");
                return;
            }

            try
            {
                var data = new SerializedOverrideableData
                {
                    AssemblyQualifiedName = typeof(T).AssemblyQualifiedName,
                    Json = JsonUtility.ToJson(overridableData)
                };
                _data.Add(data);
            }
            catch (Exception e)
            {
                // Wrapped so that the failing data type appears in the error message.
                throw new System.Runtime.Serialization.SerializationException($"Error serializing data of type {typeof(T)}", e);
            }
        }

        public SerializedOverrideableData[] Compile()
        {
            // Returns a copy, so calling Add later does not change arrays already returned.
            return _data.ToArray();
        }
    }
}
