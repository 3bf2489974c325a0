using System;

namespace Fennelia.Cartography
{
    /// <summary>
    /// Compact codes of one tile for the minimap: theme, ground type code, decoration code and
    /// custom type.
    /// </summary>
    [Serializable]
    public struct MinimapTile
    {
        public byte theme;
        public byte type;
        public byte decoration;
        public byte customType;
    }
}
