using System;

namespace Fennelia.Cartography
{
    /// <summary>
    /// Serialized description of a terrain brush drawn on single tiles. It only holds its
    /// settings; nothing is drawn.
    /// </summary>
    [Serializable]
    public class TileBrush
    {
        public string name;
    }
}
