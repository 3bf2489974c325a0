/*
 * Battle pathfinding contract. It covers path kinds, node status, two cost constants, and queries
 * for a path between two cells or for the nodes within reach of a point.
 */
using Fennelia.Pathfinding;
using UnityEngine;

namespace SongsOfConquest.Common.Battle
{
    [System.Serializable]
    public enum BattlePathType
    {
        Default,
        Static,
        Custom,
    }

    public enum BattlePathNodeStatus
    {
        Open,
        Closed,
    }

    internal static class BattlePathfindConstants
    {
        /// <summary>
        /// Both constants equal 0.01f. As const values they are copied into each use at compile
        /// time, and being internal they are visible only inside this assembly.
        /// </summary>
        public const float AvoidZoneOfControlCost = 0.01f;
        public const float AvoidDangerousMapEntitiesCost = 0.01f;
    }

    public interface IBattlePathfinder
    {
        /// <summary>
        /// One overload takes a team id and the other a troop. pathType defaults to Default and
        /// context to null, while PointsWithinReach requires an explicit pathType.
        /// </summary>
        PathNode[] PointsInPath(int teamId, Vector2Int from, Vector2Int to, BattlePathType pathType = BattlePathType.Default, BattlePathfinderContext context = null);
        PathNode[] PointsInPath(IBattleTroopState troop, Vector2Int from, Vector2Int to, BattlePathType pathType = BattlePathType.Default, BattlePathfinderContext context = null);
        PathNode[] PointsWithinReach(IBattleTroopState troop, Vector2Int point, int reach, BattlePathType pathType, BattlePathfinderContext context = null);
    }
}
