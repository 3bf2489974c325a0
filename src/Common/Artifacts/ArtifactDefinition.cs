/*
 * Holds the editor-set data for one kind of artifact and exposes it read-only through two
 * interfaces. The data covers icon, slot, category, power, whether it can drop, prefab, action,
 * content profile and a list of timed bacteria entries. Localization keys are not stored; they are
 * built on each read from the asset's name.
 */
using System.Collections.Generic;
using Fennelia.Utilities;
using SongsOfConquest.Common.ArtifactActions;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Utilities;
using UnityEngine;

namespace SongsOfConquest.Common.Artifacts
{
    /// <summary>
    /// Pairs a bacteria type with how long it lasts; an artifact keeps a list of these.
    /// </summary>
    [System.Serializable]
    public class ArtifactBacteriaRef
    {
        public BacteriaTypes     BacteriaType;
        public BacteriaDuration  Duration;
    }

    [CreateAssetMenu(fileName = "ArtifactDefinition", menuName = "Commanders/Artifacts/ArtifactDefinition")]
    public class ArtifactDefinition : ManifestableObject, IArtifactAVDefinition, IArtifactDataDefinition
    {
        [SerializeField] private               List<ArtifactBacteriaRef> _bacterias    = new List<ArtifactBacteriaRef>();
        [SerializeField] private               Sprite                    _icon;
        [SerializeField] private               ArtifactSlot              _slot;
        [SerializeField] private               ArtifactCategory          _category;
        /// <summary>
        /// New assets start at power 1 and droppable; values set in the editor override these.
        /// </summary>
        [SerializeField] private               int                       _power        = 1;
        [SerializeField] private               bool                      _canDrop      = true;

        [SerializeField] private GameObject _artifactPrefab;
        [SerializeField, Space] private ArtifactAction _action;
        [SerializeField, Space] private ContentProfileType _contentProfile = ContentProfileType.Vanilla;

        public GameObject      ArtifactPrefab => _artifactPrefab;
        public ArtifactSlot    Slot           => _slot;
        public ArtifactCategory Category      => _category;
        public int             Power          => _power;
        /// <summary>
        /// Example: an asset named "ArtifactSwordDefinition" strips to "Sword", giving
        /// "Artifacts/Sword/Name" here and "Artifacts/Sword/Description" below.
        /// </summary>
        public string          NameKey        => $"Artifacts/{StrippedName}/Name";
        public string          DescriptionKey => $"Artifacts/{StrippedName}/Description";
        public Sprite          Icon           => _icon;
        public bool            CanDrop        => _canDrop;

        /// <summary>
        /// Returns the serialized list itself, not a copy, so changes made through it change the
        /// asset's data.
        /// </summary>
        public List<ArtifactBacteriaRef>  Bacterias        => _bacterias;
        public IArtifactAction            Action           => _action;
        public ContentProfileType         ContentProfile   => _contentProfile;

        /// <summary>
        /// Replace removes every occurrence of each word anywhere in the name, not just a prefix or
        /// suffix, so renaming the asset changes both localization keys.
        /// </summary>
        private string StrippedName => name.Replace("Artifact", string.Empty).Replace("Definition", string.Empty);
    }
}
