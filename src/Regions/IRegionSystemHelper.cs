/*
 * Neighbour queries for a region, split into door-linked and edge-linked neighbours.
 */
using System.Collections.Generic;

namespace SongsOfConquest.Regions
{
    public interface IRegionSystemHelper<T>
            where T : new()
    {
        IEnumerable<IRegion<T>> GetDoorNeighbours(IRegion<T> region);
        IEnumerable<IRegion<T>> GetEdgeNeighbours(IRegion<T> region);
    }
}
