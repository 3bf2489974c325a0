/*
 * Serializable container for a reward's entries, stored as a list of RuntimeRewardData that starts
 * empty.
 */
using System;
using System.Collections.Generic;

namespace SongsOfConquest.Common.Rewards
{
    [Serializable]
    public class RuntimeReward
    {
        public List<RuntimeRewardData> RewardDataList = new List<RuntimeRewardData>();
    }
}
