/*
 * Serializable shapes that describe map entities. An entity has a name, byte grid coordinates (0
 * to 255), a numeric id and a list of components. Each component is an identifier with string
 * fields, and each field carries an override flag. The change-set type holds a single field update
 * whose value is typed as object instead of string.
 */
using System.Collections.Generic;

namespace SongsOfConquest.Common.Map
{
    [System.Serializable]
    public class MapEntityFormat
    {
        public string Name;
        public byte X;
        public byte Y;
        public ushort Id;
        public List<MapEntityFormatComponent> Components = new List<MapEntityFormatComponent>();

        public MapEntityFormat(byte x, byte y, ushort id, List<MapEntityFormatComponent> components = null, string name = "")
        {
            Name = name;
            X = x;
            Y = y;
            Id = id;
            // A null argument gets a fresh list, so Components is non-null after this constructor;
            // the field initializer's list is replaced either way.
            Components = components ?? new List<MapEntityFormatComponent>();
        }
    }

    [System.Serializable]
    public class MapEntityFormatComponent
    {
        public string Identifier;
        public List<MapEntityFormatComponentField> Fields = new List<MapEntityFormatComponentField>();
    }

    [System.Serializable]
    public class MapEntityFormatComponentField
    {
        public string Identifier;
        public string Value;
        public bool IsOverridden;
    }
    
    [System.Serializable]
    public class MapEntityFormatComponentFieldChangeSet
    {
        public string Identifier;
        /// <summary>
        /// Typed as object, unlike the string Value of MapEntityFormatComponentField, so a change
        /// set can hold a value that is not yet a string.
        /// </summary>
        public object Value;
        public bool IsOverridden;

        public MapEntityFormatComponentFieldChangeSet(string identifier, object value, bool isOverridden)
        {
            Identifier = identifier;
            Value = value;
            IsOverridden = isOverridden;
        }
    }
}
