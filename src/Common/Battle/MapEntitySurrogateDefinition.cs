/*
 * Serializable holder for a list of bacteria references. The list starts empty rather than null.
 */
using System.Collections.Generic;
using SongsOfConquest.Common.Bacterias;

namespace SongsOfConquest.Common.Battle
{
    [System.Serializable]
    public class MapEntitySurrogateDefinition
    {
        public List<BacteriaReference> Bacterias = new List<BacteriaReference>();
    }
}
