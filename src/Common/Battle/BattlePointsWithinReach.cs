/*
 * Dijkstra-style flood from one cell that collects every cell reachable within a given integer
 * travel cost. It shares search state and move rules with the route search but has no target, so
 * the adjacency flag is always false. Cells are returned in the order they are closed, with the
 * start first at cost 0.
 */
using System;
using Fennelia.Pathfinding;
using UnityEngine;
using Constants = SongsOfConquest.Common.Constants;

namespace SongsOfConquest.Common.Battle
{
    public class BattlePointsWithinReach : BattlePathfindBase
    {
        public PathNode[] PointsWithinReach(IBattleTroopState troop, int teamId, Vector2Int point, int reach, BattlePathfinderContext context)
        {
            if (point == Constants.Battle.NoPosition ||
                reach < 0)
            {
                return Array.Empty<PathNode>();
            }

            Clear();
            _troop = troop;
            _teamId = teamId;
            // Occupancy and zones of control must match this team before moves are checked.
            _mapCache.Update(_teamId);

            BattlePathNode startNode = _nodes[IndexOf(point)];
            _priorityQueue.Enqueue(startNode, startNode);

            while (_priorityQueue.Count > 0)
            {
                BattlePathNode currentNode = _priorityQueue.Dequeue();

                // A node closed earlier may still come off the queue; it is skipped so each cell
                // is reported at most once.
                if (_nodeStatus[currentNode.Index] == BattlePathNodeStatus.Closed)
                {
                    continue;
                }
                
                _nodeStatus[currentNode.Index] = BattlePathNodeStatus.Closed;

                // The cast truncates, so a cost of 3.9 passes a reach of 3. Cells over reach are
                // closed but never expanded, so nothing beyond them is reached through them.
                if ((int)currentNode.TravelCost > reach)
                {
                    continue;
                }

                // Nodes close in order of travel cost, so results come out with ascending cost.
                _pointsList.Add(new PathNode(currentNode.MapNode.Position.ToInt2(), currentNode.TravelCost));

                foreach (int neighbourIndex in currentNode.MapNode.Neighbours)
                {
                    if (_nodeStatus[neighbourIndex] == BattlePathNodeStatus.Closed)
                    {
                        continue;
                    }

                    BattlePathNode neighbour = _nodes[neighbourIndex];

                    if (!IsValidMove(currentNode, neighbour, false, context))
                    {
                        continue;
                    }
                    
                    float transitionCost = GetCost(currentNode, neighbour, false, context);
                    float tempRoute = currentNode.TravelCost + transitionCost;

                    // A travel cost of 0 means the neighbour is not yet reached. A reached
                    // neighbour is updated only by a strictly cheaper route.
                    if (neighbour.TravelCost > 0 && tempRoute >= neighbour.TravelCost)
                    {
                        continue;
                    }

                    neighbour.PreviousNode = currentNode;
                    neighbour.TravelCost = tempRoute;
                    
                    if (_priorityQueue.Contains(neighbour))
                    {
                        _priorityQueue.UpdatePriority(neighbour, neighbour);
                    }
                    else
                    {
                        _priorityQueue.Enqueue(neighbour, neighbour);
                    }
                }
            }

            return _pointsList.ToArray();
        }
    }
}
