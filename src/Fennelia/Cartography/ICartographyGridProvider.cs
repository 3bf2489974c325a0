using System;
using Unity.Mathematics;

namespace Fennelia.Cartography
{
    /// <summary>
    /// Source of the grid overlay: what to draw on each tile, with notifications when tiles change
    /// or everything must be redrawn.
    /// </summary>
    public interface ICartographyGridProvider
    {
        Action OnReload { get; set; }
        Action<int2[]> OnPositionChanged { get; set; }
        GridEntry GetGrid(int2 point);
    }
}
