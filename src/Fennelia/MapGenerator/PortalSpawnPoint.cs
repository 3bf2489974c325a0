using System;
using Unity.Mathematics;

namespace Fennelia.MapGenerator
{
    /// <summary>
    /// Where a layout portal was placed; to lists up to eight target portal ids, unused slots -1.
    /// </summary>
    [Serializable]
    public struct PortalSpawnPoint
    {
        public int2 point;
        public int id;
        public int[] to;
        public int difficulty;
        public GuardTier tier;
    }
}
