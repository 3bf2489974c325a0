/*
 * Origin of a reward, with explicit, spaced values 0, 5, 10 and 20; Unknown is the zero default.
 */
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Utilities;
using UnityEngine;

#nullable enable

namespace SongsOfConquest.Common.Rewards
{
    public enum RewardSource
    {
        Unknown = 0,
        Interaction = 5,
        Trigger = 10,
        RandomEvent = 20,
    }
}
