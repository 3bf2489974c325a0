using UnityEngine;

namespace SongsOfConquest.Common.Utilities
{
    /// <summary>
    /// Base of data assets kept in an AbstractManifest. The id is the asset's position in its
    /// manifest and is assigned by the manifest.
    /// </summary>
    public abstract class ManifestableObject : ScriptableObject, IManifestableObject
    {
        [SerializeField]
        private ushort _id;

        public ushort Id
        {
            get => _id;
            internal set => _id = value;
        }
    }
}
