/*
 * A Unity asset, creatable from the editor menu, that holds one research's serialized data and
 * exposes it read-only through IResearchDefinition. That data is its localization keys, content
 * profile, scope, building requirements (including cost and required research), icon and the
 * bacteria effects it grants. Its Id from the manifest base doubles as the research enum value.
 */
using System.Collections.Generic;
using Fennelia.Utilities;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Utilities;
using UnityEngine;

namespace SongsOfConquest.Common.Research
{
    [CreateAssetMenu(fileName = "ResearchDefinition", menuName = "Commanders/Research/Research definition")]
    public class ResearchDefinition : ManifestableObject, IResearchDefinition
    {
        [SerializeField]
        string _nameKey = "Research/NoName";

        [SerializeField]
        string _descriptionKey = "Research/NoName/Description";

        [SerializeField]
        ContentProfileType _contentProfile = ContentProfileType.Undefined;

        [SerializeField]
        ResearchScope _scope;

        [SerializeField]
        BuildingRequirements _requirements = new BuildingRequirements();
        
        [SerializeField]
        Sprite _icon;

        [SerializeField]
        List<SerializableBacteriaDef> _bacterias = new List<SerializableBacteriaDef>();

        public ResearchScope Scope => _scope;

        public string NameKey => _nameKey;
        public string DescriptionKey => _descriptionKey;
        public Sprite Icon => _icon;
        public ContentProfileType ContentProfile => _contentProfile;
        public IBuildingRequirements Requirements => _requirements;
        /// <summary>
        /// ToArray builds a new array on each read, so callers cannot change the serialized list
        /// through it.
        /// </summary>
        public SerializableBacteriaDef[] Bacterias => _bacterias.ToArray();
        /// <summary>
        /// The manifest Id is cast straight to the enum, so each asset's Id has to match the
        /// intended ResearchTypes value.
        /// </summary>
        public ResearchTypes ResearchType => (ResearchTypes) Id;
    }
}
