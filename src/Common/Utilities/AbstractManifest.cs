using System.Collections.Generic;
using UnityEngine;

namespace SongsOfConquest.Common.Utilities
{
    /// <summary>
    /// A list of data assets of one kind; an asset's id is its position in the list.
    /// </summary>
    public abstract class AbstractManifest<T> : ScriptableObject where T : ManifestableObject
    {
        [SerializeField]
        protected List<T> _objects = new List<T>();

        protected virtual bool StartIdGenerationAtZero => false;

        protected virtual void OnEnable()
        {
            AssignIds();
        }

        /// <summary>Gives every listed asset the id of its position.</summary>
        public void AssignIds()
        {
            int offset = StartIdGenerationAtZero ? 0 : 1;
            for (int i = 0; i < _objects.Count; i++)
            {
                if (_objects[i] != null)
                {
                    _objects[i].Id = (ushort)(i + offset);
                }
            }
        }

        /// <summary>The enum member name for an asset name.</summary>
        protected virtual string StripNameForEnum(string name) => name.Trim();

        /// <summary>Adds one enum member per listed asset, named after the asset and valued with its id.</summary>
        protected virtual void AddCustomEnumValues(IndexEnumGenerator classGenerator)
        {
            foreach (var entry in _objects)
            {
                if (entry != null)
                {
                    classGenerator.AddPublicConstantMember(StripNameForEnum(entry.name), entry.Id);
                }
            }
        }
    }
}
