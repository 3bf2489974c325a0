/*
 * Search node for battle pathfinding, bound to one MapNode cell. It carries the path link and the
 * travel and heuristic costs, and it orders itself in a priority queue by total cost. Equality and
 * hash use only Index, so two nodes for the same cell are equal whatever their costs.
 */
using System;
using Priority_Queue;
using UnityEngine;

namespace SongsOfConquest.Common.Battle
{
    public class BattlePathNode : GenericPriorityQueueNode<BattlePathNode>, IComparable<BattlePathNode>
    {
        public readonly int Index;
        public readonly MapNode MapNode;
        
        public BattlePathNode PreviousNode;
        public float TravelCost;
        public float HeuristicCost;
        
        public BattlePathNode(int index, MapNode mapNode)
        {
            Index = index;
            MapNode = mapNode;
        }

        /// <summary>
        /// Estimated cost of a full path through this node: the cost travelled so far plus the
        /// estimate left to the goal.
        /// </summary>
        public float TotalCost => TravelCost + HeuristicCost;
        
        public int CompareTo(BattlePathNode other)
        {
            int compareResult = TotalCost.CompareTo(other.TotalCost);

            // When total costs tie, the node with the smaller heuristic, and so nearer the goal,
            // sorts first. For example, totals 5 and 5 with heuristics 2 and 3 put the first node
            // ahead.
            if (compareResult == 0)
            {
                compareResult = HeuristicCost.CompareTo(other.HeuristicCost);
            }
            
            return compareResult;
        }

        public bool Equals(BattlePathNode other)
        {
            return Index == other.Index;
        }

        public override bool Equals(object obj)
        {
            return obj is BattlePathNode other && Equals(other);
        }

        public override int GetHashCode()
        {
            // The cell index is unique within one grid, so it serves directly as the hash.
            return Index;
        }
    }
}
