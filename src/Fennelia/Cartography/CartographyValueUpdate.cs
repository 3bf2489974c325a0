using System;
using Unity.Mathematics;

namespace Fennelia.Cartography
{
    /// <summary>
    /// One pending change of one map layer at one tile.
    /// </summary>
    [Serializable]
    public struct CartographyValueUpdate
    {
        public int2 position;
        public CartographyValueType type;
        public CartographyValueUpdateMode mode;
        public byte value;
        public bool isBlocking;
        public byte[] modeData;
    }
}
