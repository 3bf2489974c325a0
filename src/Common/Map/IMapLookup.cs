/*
 * Battle-map spatial queries: bounds checks, range and reach sets, paths for a team or for a given
 * troop, distance, and elevation checks. The pathing overloads default to BattlePathType.Default
 * and accept an optional BattlePathfinderContext, so callers may leave out both.
 */
using System.Collections.Generic;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Utilities;
using Unity.Mathematics;
using UnityEngine;

#nullable enable

namespace SongsOfConquest.Common.Map
{
    public interface IMapLookup
    {
        Vector2Int Size { get; }
        
        bool IsPointWithinMap(Vector2Int point);

        /// <summary>
        /// Takes no troop or path type and returns plain int2 points, unlike the reach overload
        /// below, which returns PathNodes for a specific troop.
        /// </summary>
        int2[] PointsWithinRange(Vector2Int point, float range);

        Fennelia.Pathfinding.PathNode[] PointsWithinReach(IBattleTroopState troop, Vector2Int point, float reach, BattlePathType pathType = BattlePathType.Default, BattlePathfinderContext? context = null);

        bool IsPointWithinReach(IBattleTroopState troop, Vector2Int from, Vector2Int to, float reach, BattlePathType pathType = BattlePathType.Default, BattlePathfinderContext? context = null);

        Fennelia.Pathfinding.PathNode[] PointsInPath(int teamId, Vector2Int from, Vector2Int to, BattlePathType pathType = BattlePathType.Default, BattlePathfinderContext? context = null);

        Fennelia.Pathfinding.PathNode[] PointsInPath(IBattleTroopState troop, Vector2Int from, Vector2Int to, BattlePathType pathType = BattlePathType.Default, BattlePathfinderContext? context = null);

        /// <summary>
        /// Batch form that takes several path requests at once and returns a list of node
        /// sequences.
        /// </summary>
        List<IEnumerable<Fennelia.Pathfinding.PathNode>> PointsInPath(int teamId, Fennelia.Pathfinding.PathRequest[] requests);

        Fennelia.Pathfinding.Internal.DebugResult PointsInPathDebug(int teamId, int2 from, int2 to);

        int Distance(Vector2Int a, Vector2Int b);

        /// <summary>
        /// Takes two points, so it tests the step between them; GetElevation gives the byte
        /// elevation of a single point.
        /// </summary>
        bool IsTraversableElevation(Vector2Int a, Vector2Int b);

        byte GetElevation(Vector2Int position);
    }
}
