using System;
using Unity.Mathematics;

namespace Fennelia.MapGenerator
{
    /// <summary>
    /// The gate of a passage between two regions. An invalid guard marks a gate left open.
    /// </summary>
    [Serializable]
    public struct GuardSpawnPoint
    {
        public int2 point;
        public bool isValidGuard;
        public int difficulty;
        public GuardTier guardTier;
    }
}
