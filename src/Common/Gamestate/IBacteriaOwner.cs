using SongsOfConquest.Common.Bacterias;
using System.Collections.Generic;

namespace SongsOfConquest.Common.Gamestate
{
    /// <summary>
    /// Represents an entity/data object that can hold and alter bacteria data
    /// </summary>
    public interface IBacteriaOwner
    {
        List<Bacteria> Bacterias { get; }

        List<BacteriaModifier> BacteriaModifiers { get; }
    }
}
