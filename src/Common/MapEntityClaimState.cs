/*
 * [Flags] with four single-bit values, so states combine: Claimed | Raze is 1 + 2 = 3.
 */
using System;

namespace SongsOfConquest.Common
{
    [Flags]
    public enum MapEntityClaimState
    {
        Claimed = 1 << 0,
        Raze = 1 << 1,
        Occupy = 1 << 2,
        Convert = 1 << 3,
    }
}
