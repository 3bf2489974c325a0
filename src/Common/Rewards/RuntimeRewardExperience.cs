/*
 * Fixed experience payload that ExtractReward builds from the configured Experience value.
 */
using System;
using UnityEngine;

namespace SongsOfConquest.Common.Rewards
{
    [Serializable]
    public class RuntimeRewardExperience
    {
        public int Experience;
    }
}
