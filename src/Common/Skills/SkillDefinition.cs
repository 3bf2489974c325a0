/*
 * Stores a skill as an asset, with its icon, its variant and its per-level data, and the number of
 * level entries sets the maximum level. A level lookup returns the stored entry for that level,
 * stamped with the level that was requested.
 */
using SongsOfConquest.Common.Bacterias;
using System;
using System.Collections.Generic;
using SongsOfConquest.Common.Utilities;
using UnityEngine;

namespace SongsOfConquest.Common.Skills
{
    [CreateAssetMenu(fileName = "SkillDefinition", menuName = "Commanders/Skills/Skill definition")]
    public class SkillDefinition : ManifestableObject, ISkillDefinition
    {
        [SerializeField]
        private List<SkillLevelDefiniton> _levels = new List<SkillLevelDefiniton>();

        [SerializeField]
        private Sprite _icon;

        [SerializeField]
        private SkillVariant _variant;

        public SkillVariant Variant => _variant;

        public int MaxLevel => _levels.Count;

        public Sprite Icon => _icon;

        public ISkillLevelDefinition GetDefinitionForLevel(int level)
        {
            // Out-of-range levels are logged and clamped rather than rejected: with three levels,
            // 0 reads level 1 and 5 reads level 3.
            if (level <= 0 || level > MaxLevel)
            {
                Debug.LogWarning("Cannot get the level definition for " + this.name + ". Level does not exist:" + level);
                level = Math.Clamp(level, 1, MaxLevel);
            }

            SkillLevelDefiniton levelDef = _levels[level-1];
            // The level number is written onto the shared entry on each lookup instead of being
            // saved, so Level shows the level last requested.
            levelDef._level = level;
            return levelDef;
        }
    }

    [Serializable]
    public class SkillBacteriaDefinition
    {
        public BacteriaTypes Type;
        public Common.Bacterias.BacteriaDuration Duration;
    }

    [Serializable]
    public class SkillLevelDefiniton : ISkillLevelDefinition
    {
        [NonSerialized, HideInInspector]
        public int _level;

        [SerializeField]
        List<SkillBacteriaDefinition> _bacterias = new List<SkillBacteriaDefinition>();


        public IList<SkillBacteriaDefinition> Bacterias => _bacterias;

        public int Level => _level;
    }
}
