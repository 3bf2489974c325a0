/*
 * Level reward payload: how many levels to add and the AddCommanderXPType that goes with them.
 */
using System;
using SongsOfConquest.Common.Adventure;

namespace SongsOfConquest.Common.Rewards
{
    [Serializable]
    public class RuntimeRewardLevel
    {
        public int LevelsToAdd;
        public AddCommanderXPType Type;
    }
}
