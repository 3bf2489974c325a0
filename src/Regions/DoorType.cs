/*
 * Kinds of region door, with None as the zero default.
 */
#nullable enable

namespace SongsOfConquest.Regions
{
    public enum DoorType
    {
        None,
        Hostile,
        Gate,
        Portal,
        Blocker,
        TownWallGate
    }
}
