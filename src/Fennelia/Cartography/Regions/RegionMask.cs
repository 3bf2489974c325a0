using System.Collections.Generic;
using Unity.Mathematics;

namespace Fennelia.Cartography.Regions
{
    /// <summary>
    /// A set of map points forming one area.
    /// </summary>
    public class RegionMask
    {
        private readonly HashSet<int2> _points = new HashSet<int2>();

        public int Count => _points.Count;

        public bool Add(int2 point) => _points.Add(point);

        public bool Contains(int2 point) => _points.Contains(point);

        public IEnumerable<int2> Points => _points;
    }
}
