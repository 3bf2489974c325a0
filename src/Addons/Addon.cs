using System;

namespace SongsOfConquest.Addons
{
    /// <summary>
    /// The purchasable add-ons as a flag set; a player's owned add-ons travel as the int of this set.
    /// </summary>
    [Flags]
    public enum Addon
    {
        None = 0,
        EarlyBacker = 1 << 0,
        ChaoticCoalition = 1 << 1,
    }
}
