/*
 * Manifest entry for one research: its scope, name and description keys, icon, content profile,
 * building requirements, attached bacteria definitions and its ResearchTypes value.
 */
using Fennelia.Utilities;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Utilities;
using UnityEngine;

namespace SongsOfConquest.Common.Research
{
    public interface IResearchDefinition : IManifestableObject
    {
        ResearchScope Scope { get; }
        string NameKey { get; }
        string DescriptionKey { get; }
        Sprite Icon { get; }
        ContentProfileType ContentProfile { get; }
        IBuildingRequirements Requirements { get; }
        SerializableBacteriaDef[] Bacterias { get; }
        ResearchTypes ResearchType { get; }
    }
}
