using System;

namespace Fennelia.Cartography
{
    /// <summary>
    /// Serialized description of a terrain brush drawn once per chunk of tiles. It only holds its
    /// settings; nothing is drawn.
    /// </summary>
    [Serializable]
    public class ChunkBrush
    {
        public string name;
    }
}
