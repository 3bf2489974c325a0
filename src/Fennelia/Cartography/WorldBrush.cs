using System;

namespace Fennelia.Cartography
{
    /// <summary>
    /// Serialized description of a terrain brush drawn once over the whole world. It only holds its
    /// settings; nothing is drawn.
    /// </summary>
    [Serializable]
    public class WorldBrush
    {
        public string name;
    }
}
