/*
 * Manifest entry for a skill: its variant, maximum level, optional icon, and per-level definitions
 * fetched by level number.
 */
using SongsOfConquest.Common.Utilities;
using UnityEngine;
using Fennelia.Pathfinding;

namespace SongsOfConquest.Common.Skills
{
    public interface ISkillDefinition : IManifestableObject
    {
        SkillVariant Variant { get; }
        int MaxLevel { get; }
        Sprite? Icon { get; }
        ISkillLevelDefinition GetDefinitionForLevel(int level);
    }
}
