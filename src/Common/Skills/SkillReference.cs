/*
 * Identifies a skill at a given level and derives its localization keys from that pair.
 */
using System;
using SongsOfConquest;

namespace SongsOfConquest.Common.Skills
{
    [Serializable]
    public struct SkillReference
    {
        public SkillTypes Skill;
        public int Level;

        /// <summary>
        /// Without a level the reference is to a newly gained skill, at level 1.
        /// </summary>
        public SkillReference(SkillTypes skill, int level = 1)
        {
            Skill = skill;
            Level = level;
        }
        
        /// <summary>
        /// Two references are equal only when both skill and level match, and the hash combines the
        /// same two values.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is SkillReference other))
            {
                return false;
            }

            return Skill == other.Skill && Level == other.Level;
        }
        
        public override int GetHashCode()
        {
            return Skill.GetHashCode() ^ Level.GetHashCode();
        }
    }

    public static class SkillReferenceUtility
    {
        /// <summary>
        /// Keys are built from the enum name. A skill named X at level 2 gives "Skills/X",
        /// "Skills/X/Level2/Description" and "Skills/X/Lore".
        /// </summary>
        public static string GetLocalizationNameKey(this SkillReference skillReference)
        {
            return $"Skills/{skillReference.Skill}";
        }

        public static string GetLocalizationDescriptionKey(this SkillReference skillReference)
        {
            return $"{skillReference.GetLocalizationNameKey()}/Level{skillReference.Level}/Description";
        }

        public static string GetLocalizationLoreKey(this SkillReference skillReference)
        {
            return $"{skillReference.GetLocalizationNameKey()}/Lore";
        }
    }
}
