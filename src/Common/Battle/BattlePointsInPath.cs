/*
 * A* route search over the pathfinder's node array, from one cell to another. It resets the shared
 * search state, brings the map cache up to date for the team, and expands neighbours under the
 * base class's IsValidMove and GetCost rules. It returns the path from start to end with the
 * cumulative cost at each step, or an empty array if either end is NoPosition or the target is
 * unreachable.
 */
using System;
using System.Collections.Generic;
using Fennelia.Grid;
using Fennelia.Pathfinding;
using Unity.Mathematics;
using UnityEngine;
using Constants = SongsOfConquest.Common.Constants;

namespace SongsOfConquest.Common.Battle
{
    public class BattlePointsInPath : BattlePathfindBase
    {
        public PathNode[] PointsInPath(IBattleTroopState troop, int teamId, Vector2Int from, Vector2Int to, BattlePathfinderContext context)
        {
            if (from == Constants.Battle.NoPosition ||
                to == Constants.Battle.NoPosition)
            {
                return Array.Empty<PathNode>();
            }

            Clear();
            _troop = troop;
            _teamId = teamId;
            // Occupancy and zone-of-control data must reflect this team before any node is read.
            _mapCache.Update(_teamId);
            
            BattlePathNode startNode = _nodes[IndexOf(from)];
            BattlePathNode endNode = _nodes[IndexOf(to)];
            
            // When the destination holds a troop or an attackable entity, the final step into it
            // is flagged as an adjacency to the target. That flag lets IsValidMove and GetCost
            // treat the step differently so an occupied target can still end a path.
            bool isTargetOccupied = _mapCache.GetMapNode(endNode.Index).IsOccupied();
            
            BattlePathNode currentNode = null;

            _priorityQueue.Enqueue(startNode, startNode);
            
            while (_priorityQueue.Count > 0)
            {
                currentNode = _priorityQueue.Dequeue();

                // A node closed earlier may still come off the queue; it is skipped so that each
                // cell is expanded at most once.
                if (_nodeStatus[currentNode.Index] == BattlePathNodeStatus.Closed)
                {
                    continue;
                }
                
                // mark current as closed
                _nodeStatus[currentNode.Index] = BattlePathNodeStatus.Closed;

                // if current is goal
                if (currentNode.Equals(endNode))
                {
                    // break
                    break;
                }

                foreach (int neighbourIndex in currentNode.MapNode.Neighbours)
                {
                    // for neighbour in current.Neighbours
                    if (_nodeStatus[neighbourIndex] == BattlePathNodeStatus.Closed)
                    {
                        continue;
                    }
                    
                    BattlePathNode neighbour = _nodes[neighbourIndex];
                    bool isEnemyTargetAdjacency = isTargetOccupied && neighbour.Equals(endNode);

                    if (!IsValidMove(currentNode, neighbour, isEnemyTargetAdjacency, context))
                    {
                        // skip to next neighbour
                        continue;
                    }
                    
                    float transitionCost = GetCost(currentNode, neighbour, isEnemyTargetAdjacency, context);
                    float newCost = currentNode.TravelCost + transitionCost;

                    // A travel cost of 0 means the neighbour is not yet reached. A reached
                    // neighbour is updated only by a strictly cheaper route.
                    if (neighbour.TravelCost > 0 && newCost >= neighbour.TravelCost)
                    {
                        // skip to next neighbour
                        continue;
                    }

                    // else, we have an improvement
                        
                    // record the cost from the start node to this last (discovered) node
                        
                    float heuristic = neighbour.TravelCost > 0 ? neighbour.HeuristicCost : GetHeuristic(neighbour, endNode);

                    neighbour.PreviousNode = currentNode;
                    neighbour.TravelCost = newCost;
                    neighbour.HeuristicCost = heuristic;
                    
                    // use its estimated value to update its queue item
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

            // currentNode is the last node dequeued, so if the loop ran out without reaching the
            // goal there is no path.
            if (currentNode == null || !currentNode.Equals(endNode))
            {
                return Array.Empty<PathNode>();
            }
            
            // Walks PreviousNode links from the goal back to a node with no predecessor, and the
            // reverse then puts the start first.
            BuildPath(endNode, _pointsList);
            _pointsList.Reverse();
            
            return _pointsList.ToArray();
        }

        /// <summary>
        /// Estimates the remaining step count on the staggered hex grid. Row steps can also shift x
        /// by half a column, so dx is reduced by about dy / 2, and the xor of direction and row
        /// parity chooses the rounding. For example, from (2,1) to (4,3): dx 2, dy 2, the odd row
        /// makes the xor true, dx becomes max(0, 2 - 3/2) = 1, and the result is 3.
        /// </summary>
        private float GetHeuristic(BattlePathNode fromNode, BattlePathNode endNode)
        {
            int xCur = fromNode.MapNode.Position.x;
            int yCur = fromNode.MapNode.Position.y;
            int xEnd = endNode.MapNode.Position.x;
            int yEnd = endNode.MapNode.Position.y;
            
            int dx1 = xEnd - xCur;
            int dy1 = yEnd - yCur;
            
            int dx = math.abs(dx1);
            int dy = math.abs(dy1);
            
            // Calculate the heuristic distance
            if (dx1 < 0 ^ (fromNode.MapNode.Position.y & 1) == 1) // Just a xor comparison
            {
                dx = math.max(0, dx - (dy + 1) / 2);
            }
            else
            {
                dx = math.max(0, dx - dy / 2);
            }

            return dx + dy;
        }

        private void BuildPath(BattlePathNode endNode, List<PathNode> path)
        {
            BattlePathNode currentNode = endNode;

            while (currentNode != null)
            {
                // Each entry records the cumulative travel cost to that cell, not the cost of the
                // single step.
                path.Add(new PathNode(currentNode.MapNode.Position.ToInt2(), currentNode.TravelCost));
                currentNode = currentNode.PreviousNode;
            }
        }
    }
}
