/*
 * How a region is entered: from an edge or from a door.
 */
#nullable enable

namespace SongsOfConquest.Regions
{
    public enum EntranceType
    {
        FromEdge, FromDoor
    }
}
