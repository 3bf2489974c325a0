/*
 * Holds a grid position, a byte type and a travel cost, which defaults to positive infinity when
 * the constructor is not given one.
 */
using Unity.Mathematics;
using UnityEngine;

namespace SongsOfConquest.Common.Map.Cache
{
    public struct DynamicIdCacheEntry
    {
        public int2 position;
        public byte type;
        public float travelCost;

        public DynamicIdCacheEntry(int2 position, byte type, float travelCost = float.PositiveInfinity)
        {
            this.position = position;
            this.type = type;
            this.travelCost = travelCost;
        }
    }
}
