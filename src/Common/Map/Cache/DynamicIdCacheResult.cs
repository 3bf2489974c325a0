/*
 * Value returned for each occupant of a tile: its id, type byte and travel cost.
 */
#nullable enable

namespace SongsOfConquest.Common.Map.Cache
{
    public struct DynamicIdCacheResult
    {
        public int id;
        public byte type;
        public float travelCost;
    }
}
