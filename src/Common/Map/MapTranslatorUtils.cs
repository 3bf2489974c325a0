/*
 * Finds how far along a path a unit can move with the moves it has left.
 */
using Fennelia.Pathfinding;
using Unity.Mathematics;

namespace SongsOfConquest.Common.Map {
    public static class MapTranslatorUtils {
        /// <summary>
        /// This method assumes that every non-solid tile is considered to be able to stop "movement" on.
        /// </summary>
        public static bool GetLastReachablePointInPath(PathNode[] path, bool isTargetSolid, float movesLeft,
            out int2 resultPoint, out float resultCost) {
            resultPoint = int2.zero;
            resultCost = 0f;

            // An empty path, or less than half a move left, returns false with point zero and cost
            // zero.
            if (path.Length == 0) {
                return false;
            }

            if (movesLeft < 0.5f) {
                return false;
            }

            var target = path[path.Length - 1].point;
            for (int i = 0; i < path.Length; i++) {
                var node = path[i];
                // A solid target is never stood on. The walk stops at the node before it, or
                // returns true with point zero if the target is the first node.
                if (node.point.x == target.x && node.point.y == target.y && isTargetSolid) {
                    return true;
                }
                
                resultPoint = node.point;
                resultCost = node.travelCost;
                
                // Each node's travelCost is compared directly with movesLeft, so it is the cost to
                // reach that node. With 3 moves and costs 1, 2 and 3, the node costing 3 is
                // returned.
                if (movesLeft - node.travelCost < 0.5f) {
                    return true;
                }
            }

            return true;
        }
    }
}
