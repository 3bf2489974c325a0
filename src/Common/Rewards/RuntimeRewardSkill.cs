/*
 * Fixed skill reward: the skill type and the level to grant.
 */
using System;
using UnityEngine;

namespace SongsOfConquest.Common.Rewards
{
    [Serializable]
    public class RuntimeRewardSkill
    {
        public SkillTypes Skill;
        public int Level;
    }
}
