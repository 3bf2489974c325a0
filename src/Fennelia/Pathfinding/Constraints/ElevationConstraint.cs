using System;

namespace Fennelia.Pathfinding.Constraints
{
    /// <summary>
    /// Units climb or drop at most one elevation level per move.
    /// </summary>
    public static class ElevationConstraint
    {
        public const int MaxStep = 1;

        public static bool Allows(int fromElevation, int toElevation) => Math.Abs(fromElevation - toElevation) <= MaxStep;
    }
}
