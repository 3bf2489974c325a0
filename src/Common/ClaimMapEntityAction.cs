/*
 * Actions on a map entity, numbered 0 to 8; Disband shares Raze's value and Sack shares Break's.
 */
using System;

namespace SongsOfConquest.Common
{
    public enum ClaimMapEntityAction
    {
        Claim = 0,
        Raze = 1,
        Occupy = 2,
        Loot = 3,
        Unclaim = 4,
        Reclaim = 5,
        UtilityClaim = 6,
        Convert = 7,
        Break = 8,
        Disband = Raze,
        Sack = Break,
    }
}
