/*
 * An empty serializable class that implements the memberless ISkyColor.
 */
using System;

namespace Fennelia.Cartography.Sky
{
    [Serializable]
    public class SkyColor : ISkyColor
    {
    }
}
