/*
 * Packs a start tile, a direction and a length into a uint edge hash and unpacks it again, which
 * the debuggers use to display edges.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace SongsOfConquest.Regions
{
    public static class RegionUtilities
    {
        /// <summary>
        /// Bits 0–11 hold x, bits 12–23 y, bits 24–25 direction and bits 26–31 length, so the
        /// fields round-trip for x and y in 0–4095, direction 0–3 and length 0–63. For example, x
        /// 10, y 3, direction 1 and length 4 give 285224970.
        /// </summary>
        public static uint CreateEdgeHash(int x, int y, int direction, int length)
        {
            return (uint)(0 | (x) | (y << 12) | (direction << 24) | (length << 26));
        }
        
        public static RegionEdgeData ExtractEdgeData(uint edgeHash)
        {
            var x = edgeHash & 0xFFF;         // Extract x (first 12 bits)
            var y = (edgeHash >> 12) & 0xFFF;   // Extract y (next 12 bits)
            var direction = (edgeHash >> 24) & 0x3; // Extract direction (next 2 bits)
            var length = (edgeHash >> 26) & 0x3F;

            return new RegionEdgeData
            {
                X = x,
                Y = y,
                Direction = direction,
                Length = length
            };
        }
        
        /// <summary>
        /// Decodes the hash and copies the positions yielded by RegionEdgeData into a new list.
        /// </summary>
        public static List<Vector2Int> GetEdgePositions(uint edgeHash)
        {
            var edgeData = ExtractEdgeData(edgeHash);
            return edgeData.Positions.ToList();
        }
    }
}
