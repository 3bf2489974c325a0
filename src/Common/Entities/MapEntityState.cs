/*
 * Serializable state of one map entity: identity, position, category, visibility, enabled flag,
 * interaction and trigger histories, bacteria lists, and an array of per-component overridable
 * data. The component array is not itself marked for serialization. Instead OnBeforeSerialize
 * turns each entry into a string through ObjectSerializer, and OnAfterDeserialize rebuilds the
 * array from those strings, keeping each slot's position. Lookups by type return the first
 * assignable entry. Format builds a compact map-file record whose fields can be limited to those
 * that differ from a comparison state.
 */
using System;
using System.Collections;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Fennelia.Utilities;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Map;
using SongsOfConquest.Common.Entities.Adventure;

namespace SongsOfConquest.Common.Entities
{
    [Serializable]
    public class MapEntityState : IMapEntityState, IBacteriaOwner, ISerializationCallbackReceiver
    {
        [SerializeField] private string _name;
        [SerializeField] private int _id;
        [SerializeField] private ushort _blueprintId;
        [SerializeField] private Vector2Int _position;
        [SerializeField] private string[] _serializableComponentData;
        [SerializeField] private bool _isEnabled;
        [SerializeField] private bool _isVisibleInGame;
        [SerializeField] private MapEntityCategory _category;
        [SerializeField] private MapEntityEditorCategory _editorCategory;

        [SerializeField] private List<InteractionStats> _interactionStats = new List<InteractionStats>();
        [SerializeField] private List<InteractionStats> _triggerStats = new List<InteractionStats>();
        [SerializeField] private List<BacteriaReference> _bacterias = new List<BacteriaReference>();
        [SerializeField] private List<BacteriaOwnerStatus> _statuses = new List<BacteriaOwnerStatus>();
        /// <summary>
        /// Modifiers are not serialized, so they are not kept across a save and load.
        /// </summary>
        [NonSerialized] private List<BacteriaModifier> _bacteriaModifiers = new List<BacteriaModifier>();

        /// <summary>
        /// Slot positions matter: index i here pairs with index i of _serializableComponentData in
        /// both serialization callbacks, and null slots are allowed.
        /// </summary>
        internal IMapEntityComponentOverridableData[] _componentData;

        public MapEntityState(string name, int id, ushort blueprintId,
            IMapEntityComponentOverridableData[] componentData, bool isVisibleInGame, MapEntityCategory category,
            MapEntityEditorCategory editorCategory)
        {
            _name = name;
            _id = id;
            _blueprintId = blueprintId;
            _componentData = componentData;
            _isVisibleInGame = isVisibleInGame;
            _category = category;
            _editorCategory = editorCategory;
            _isEnabled = true;
        }

        public string Name => _name;
        public int Id => _id;
        public ushort BlueprintId => _blueprintId;
        
        public bool IsEnabled
        {
            get => _isEnabled;
            set
            {
                // The event is raised only on an actual change, so assigning the current value
                // again does nothing.
                if (_isEnabled != value)
                {
                    _isEnabled = value;
                    OnEnableStateChanged.SafeInvoke(_isEnabled);
                }
            }
        }

        /// <summary>
        /// This setter and the two below cast back to List&lt;T&gt;, so they need a List&lt;T&gt;
        /// instance; any other IList implementation fails the cast.
        /// </summary>
        public IList<BacteriaReference> Bacterias
        {
            get => _bacterias;
            set => _bacterias = (List<BacteriaReference>)value;
        }

        public IList<BacteriaModifier> BacteriaModifiers
        {
            get => _bacteriaModifiers;
            set => _bacteriaModifiers = (List<BacteriaModifier>)value;
        }

        public IList<BacteriaOwnerStatus> Statuses
        {
            get => _statuses;
            set => _statuses = (List<BacteriaOwnerStatus>)value;
        }

        public Action<bool> OnEnableStateChanged { get; set; }

        /// <summary>
        /// Delegates to each component data entry that implements IPurgeModifiableStats; the
        /// _bacteriaModifiers list itself is left as it is.
        /// </summary>
        public void PurgeBacteriaModifiers()
        {
            foreach (var component in _componentData.OfType<IPurgeModifiableStats>())
            {
                component.PurgeModifiableStats();
            }
        }

        public int Level => 1;
        public Vector2Int Position { get => _position; set => _position = value; }
        public MapEntityCategory Category => _category;
        public MapEntityEditorCategory EditorCategory => _editorCategory;
        public List<InteractionStats> InteractionStats => _interactionStats;
        public List<InteractionStats> TriggerStats => _triggerStats;
        public bool IsVisibleInGame => _isVisibleInGame;

        /// <summary>
        /// Returns the first non-null entry whose runtime type is T or derives from or implements
        /// it, or null when none matches. _componentData must not be null here, since
        /// FirstOrDefault throws on a null source.
        /// </summary>
        public T GetComponentData<T>() where T : class, IMapEntityComponentOverridableData
        {
            return _componentData.FirstOrDefault(x => x != null && typeof(T).IsAssignableFrom(x.GetType())) as T;
        }

        public bool TryGetComponentData<T>(out T component) where T : class, IMapEntityComponentOverridableData
        {
            component = GetComponentData<T>();
            return component != null;
        }

        public IMapEntityComponentOverridableData GetComponentData(Type type)
        {
            return _componentData.FirstOrDefault(x => x != null && type.IsAssignableFrom(x.GetType()));
        }

        /// <summary>
        /// Each add grows the array by one and copies it; entries added earlier take precedence in
        /// type lookups.
        /// </summary>
        public void AddComponentData(IMapEntityComponentOverridableData componentOverridableData)
        {
            if (_componentData == null)
            {
                _componentData = new IMapEntityComponentOverridableData[] { componentOverridableData };
            }
            else
            {
                Array.Resize(ref _componentData, _componentData.Length + 1);
                _componentData[_componentData.Length - 1] = componentOverridableData;
            }
        }

        #region Overridable Data Serialization

        /// <summary>
        /// Custom JSON data is serialized from its own GetJson output, tagged with the component's
        /// runtime type; other data is serialized as the object itself. A null slot leaves a null
        /// string, which OnAfterDeserialize skips, so positions line up.
        /// </summary>
        public void OnBeforeSerialize()
        {
            if (_componentData == null)
            {
                return;
            }

            var objectSerializer = new ObjectSerializer(new UnityJsonSerializer());
            _serializableComponentData = new string[_componentData.Length];

            for (var i = 0; i < _componentData.Length; i++)
            {
                var component = _componentData[i];
                if (component == null)
                {
                    continue;
                }

                string serializedData;
                if (component is AbstractCustomJsonOverridableData componentAsCustom)
                {
                    serializedData = objectSerializer.Serialize(component.GetType(), componentAsCustom.GetJson());
                }
                else
                {
                    serializedData = objectSerializer.Serialize(component);
                }

                _serializableComponentData[i] = serializedData;
            }
        }

        /// <summary>
        /// Builds a new array of the same length, with null or empty strings left as null slots.
        /// When no strings were stored, the existing _componentData is kept.
        /// </summary>
        public void OnAfterDeserialize()
        {
            if (_serializableComponentData == null)
            {
                return;
            }

            var objectSerializer = new ObjectSerializer(new UnityJsonSerializer());
            _componentData = new IMapEntityComponentOverridableData[_serializableComponentData.Length];

            for (var i = 0; i < _serializableComponentData.Length; i++)
            {
                var serializedData = _serializableComponentData[i];
                if (!string.IsNullOrEmpty(serializedData))
                {
                    _componentData[i] = objectSerializer.Deserialize<IMapEntityComponentOverridableData>(serializedData);
                }
            }
        }

        #endregion

        #region MapEntityFormatCastable Members

        /// <summary>
        /// The position is cast to byte, so coordinates are kept only modulo 256; for example x =
        /// 300 is written as 44.
        /// </summary>
        public MapEntityFormat Format
            (IObjectSerializer objectSerializer, IMapEntityState compareState = null)
        {
            var x = (byte)Position.x;
            var y = (byte)Position.y;
            var blueprintId = BlueprintId;
            // A null component slot becomes a null entry in the list, which keeps positions
            // intact.
            var componentData = _componentData?.Select(component => CreateComponentFormat(objectSerializer, component, compareState))
                .ToList();
            return new MapEntityFormat(x, y, blueprintId, componentData, "");
        }

        private MapEntityFormatComponent CreateComponentFormat(IObjectSerializer objectSerializer,
            IMapEntityComponentOverridableData overridableData, IMapEntityState compareState = null)
        {
            if (overridableData == null)
            {
                return null;
            }

            var fields = new List<MapEntityFormatComponentField>();
            var type = overridableData.GetType();
            // Non-public fields are included too, so fields are left out only through the
            // HideInInspector or LevelEditorHide attributes.
            foreach (var fieldInfo in type.GetFields(System.Reflection.BindingFlags.Instance |
                                                     System.Reflection.BindingFlags.Public |
                                                     System.Reflection.BindingFlags.NonPublic))
            {
                var customAttributes = fieldInfo.GetCustomAttributes(false);
                if (customAttributes.Any(x => x is HideInInspector))
                {
                    continue;
                }

                if (customAttributes.Any(x => x is LevelEditorHideAttribute))
                {
                    continue;
                }

                // With a compare state that has a component of this type, a field is written only
                // when both values are non-null and their serialized forms differ. Without such a
                // component, every field that is not hidden is written.
                var compareData = compareState?.GetComponentData(type);
                if (compareData != null)
                {
                    var compareValue = fieldInfo.GetValue(compareData);
                    var mapValue = fieldInfo.GetValue(overridableData);
                    if (compareValue == null || mapValue == null)
                    {
                        continue;
                    }

                    var serializedCompareData = objectSerializer.Serialize(compareValue);
                    var serializedMapData = objectSerializer.Serialize(mapValue);
                    if (serializedCompareData.Equals(serializedMapData))
                    {
                        continue;
                    }
                }

                // Every emitted field is marked overridden, with the field name as identifier and
                // the field value serialized on its own.
                var field = new MapEntityFormatComponentField
                {
                    Identifier = fieldInfo.Name,
                    IsOverridden = true,
                    Value = objectSerializer.Serialize(fieldInfo.GetValue(overridableData))
                };

                fields.Add(field);
            }

            // The component is named by its assembly-qualified type name, the same form of name
            // that CopyOverridableData passes to Type.GetType.
            var componentFormat = new MapEntityFormatComponent
            {
                Identifier = type.AssemblyQualifiedName,
                Fields = fields
            };
            return componentFormat;
        }

        #endregion
    }
}
