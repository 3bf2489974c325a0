namespace Fennelia.Pathfinding.Cost
{
    /// <summary>
    /// Cost of one move: the travel cost of the tile entered, 1.4 times that for a diagonal move.
    /// A blocked tile (infinite cost) can't be entered.
    /// </summary>
    public static class StepCost
    {
        public const float DiagonalMultiplier = 1.4f;

        public static bool IsPassable(float travelCost) => !float.IsInfinity(travelCost) && !float.IsNaN(travelCost);

        public static float Get(float enteredTileCost, bool isDiagonal)
        {
            if (!IsPassable(enteredTileCost))
            {
                return float.PositiveInfinity;
            }

            return isDiagonal ? enteredTileCost * DiagonalMultiplier : enteredTileCost;
        }
    }
}
