/*
 * Rebuilds the bacteria graph and returns the resulting list of nodes.
 */
using System.Collections.Generic;

namespace SongsOfConquest.Server.Bacterias
{
    public interface IBacteriaSystemGraphBuilder
    {
        List<IBacteriaSystemNode> Rebuild();
    }
}
