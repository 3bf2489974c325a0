/*
 * Finds skill definitions in the manifest's object list by a linear search on Id. Lookups by Id or
 * by skill type throw when no entry matches, while Exists reports absence as false.
 */
using System;
using System.Linq;
using SongsOfConquest.Common.Skills;
using SongsOfConquest.Common.Utilities;
using UnityEngine;

namespace SongsOfConquest.Common.Skills
{
    [CreateAssetMenu(fileName = "SkillManifest", menuName = "Commanders/Skills/Skill manifest")]
    public class SkillManifest : AbstractManifest<SkillDefinition>, ISkillManifest
    {
        public SongsOfConquest.Common.Skills.ISkillDefinition[] All
        {
            get 
            {
                // Builds a new array on every access.
                return _objects.ToArray();
            }
        }

        public ISkillDefinition GetDefinition(ushort Id)
        {
            for (int i = 0; i < _objects.Count; i++)
            {
                if (_objects[i].Id == Id)
                    return _objects[i];
            }
            throw new Exception($"Skill with Id {Id} not found");
        }

        public ISkillLevelDefinition GetDefinitionForLevel(SkillTypes skill, int level)
        {
            // Level bounds are handled by the definition, which clamps out-of-range levels.
            return GetDefinition( (ushort)skill ).GetDefinitionForLevel(level);
        }

        public int GetMaxLevel(SkillTypes skill)
        {
            return GetDefinition((ushort)skill).MaxLevel;
        }

        public bool Exists(SkillTypes type)
        {
            return _objects.Any(x => x.Id == (ushort)type);
        }
    }
}
