/*
 * Random skill request: a skill variant plus a seed that ExtractReward sets before returning it.
 */
using System;
using SongsOfConquest.Common.Skills;
using UnityEngine;

namespace SongsOfConquest.Common.Rewards
{
    [Serializable]
    public class RuntimeRewardRandomSkill
    {
        public SkillVariant Variant;

        [HideInInspector]
        public int RandomSeed;
    }
}
