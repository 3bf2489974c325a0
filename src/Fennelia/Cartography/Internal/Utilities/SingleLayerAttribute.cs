using System;

namespace Fennelia.Cartography.Internal.Utilities
{
    /// <summary>
    /// Marks an int field as holding the index of exactly one render layer (0 to 31) rather than a
    /// layer mask.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class SingleLayerAttribute : Attribute
    {
    }
}
