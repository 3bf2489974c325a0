/*
 * Holds the grid state and step rules shared by battle pathfinders. After injection, Initialize
 * subscribes to the map cache, and only when the cache reports it is initialized are the node
 * array, status array, priority queue and point list built, all sized to Width * Height of the
 * default battle map. Between searches Clear resets per-node costs, links and statuses along with
 * the queue, list, troop and team. IsValidMove decides whether one step is allowed under a
 * BattlePathfinderContext, GetCost prices it, and IndexOf turns a grid position into the same
 * row-major index used for the node arrays. Dispose unsubscribes and drops the node arrays.
 */
using System;
using System.Collections.Generic;
using Fennelia.Pathfinding;
using Priority_Queue;
using Unity.Mathematics;
using UnityEngine;
using Zenject;
using Constants = SongsOfConquest.Constants;

namespace SongsOfConquest.Common.Battle
{
    public abstract class BattlePathfindBase : IDisposable
    {
        [Inject]
        protected BattlePathfinderMapCache _mapCache;

        private readonly int Width;
        private readonly int Height;
        private readonly int TraversableElevation;
        
        protected BattlePathNode[] _nodes;
        protected BattlePathNodeStatus[] _nodeStatus;
        protected GenericPriorityQueue<BattlePathNode, BattlePathNode> _priorityQueue;

        protected List<PathNode> _pointsList;
        
        protected IBattleTroopState _troop;
        protected int _teamId;

        protected BattlePathfindBase()
        {
            Width = Constants.Battle.DEFAULT_MAP_SIZE.x;
            Height = Constants.Battle.DEFAULT_MAP_SIZE.y;
            // Adjacent nodes may differ in elevation by at most this much; IsValidMove rejects
            // larger climbs or drops.
            TraversableElevation = 1;

            // A team id of -1 marks that no team is set; Clear restores this value after every
            // search.
            _teamId = -1;
        }

        [Inject]
        public void Initialize()
        {
            // The node arrays stay null until the cache raises OnInitialized, so Clear called
            // before that throws on the null _nodes.
            _mapCache.OnInitialized += HandleOnInitialized;
        }

        private void HandleOnInitialized()
        {
            _nodes = new BattlePathNode[Width * Height];
            
            for (int i = 0; i < Width * Height; i++)
            {
                // Node i wraps map-cache node i, so array positions line up with the row-major
                // indices that IndexOf produces.
                _nodes[i] = new BattlePathNode(i, _mapCache.GetMapNode(i));
            }

            _nodeStatus = new BattlePathNodeStatus[Width * Height];
            _priorityQueue = new GenericPriorityQueue<BattlePathNode, BattlePathNode>(Width * Height);
            
            _pointsList = new List<PathNode>(Width * Height);
        }
        
        /// <summary>
        /// Every node is reset to no previous node and zero travel and heuristic cost, and every
        /// status goes back to Open, so no result from an earlier search leaks into the next one.
        /// </summary>
        protected void Clear()
        {
            foreach (var node in _nodes)
            {
                node.PreviousNode = null;
                node.TravelCost = 0;
                node.HeuristicCost = 0;
            }

            for (int i = 0; i < _nodeStatus.Length; i++)
            {
                _nodeStatus[i] = BattlePathNodeStatus.Open;
            }

            _priorityQueue.Clear();
            _pointsList.Clear();

            _troop = null;
            _teamId = -1;
        }
        
        protected bool IsValidMove(BattlePathNode fromNode, BattlePathNode toNode, bool isOccupiedEndNode, BattlePathfinderContext context)
        {
            var toMapNode = toNode.MapNode;
            var fromMapNode = fromNode.MapNode;
            
            // These terrain checks come before the occupied-end exemption, so even an occupied end
            // node fails if it is invalid, blocked or too steep.
            if (!toMapNode.Valid || toMapNode.Blocked)
                return false;

            // For example, stepping from elevation 2 to elevation 4 gives a difference of 2, which
            // is more than 1, so the move is refused.
            if (math.abs(fromMapNode.Elevation - toMapNode.Elevation) > TraversableElevation)
                return false;

            // Only the context forbid rules are skipped for an occupied end node; this is what
            // lets a path end on a troop or entity it may not pass through.
            if (isOccupiedEndNode) //Occupied end nodes are always considered valid
                return true;
            
            if (context.ForbidTroops && toMapNode.TroopData.IsOccupied)
                return false;

            if (context.ForbidZoneOfControl && toMapNode.TroopData.IsInZoneOfControl)
                return false;

            if (context.ForbidAttackableMapEntities && toMapNode.MapEntityData.IsAttackable)
                return false;

            if (context.ForbidDangerousMapEntities && toMapNode.MapEntityData.IsDangerous)
                return false;

            return true;
        }

        /// <summary>
        /// A normal step costs 1 plus small penalties of 0.01 each; an occupied end node costs 0.
        /// For example, with AvoidZoneOfControl set and three troops exerting zone of control on
        /// the target, the cost is 1 + 3 * 0.01 = 1.03.
        /// </summary>
        protected float GetCost(BattlePathNode fromNode, BattlePathNode toNode, bool isOccupiedEndNode, BattlePathfinderContext context)
        {
            if (isOccupiedEndNode)
                return 0;
            
            float cost = 1f;
            
            var toMapNode = toNode.MapNode;
            // The penalty unit is one hundredth of a step, so avoidance only changes which of the
            // paths of equal length wins rather than forcing a longer detour.
            var minCost = cost / 100;
            
            if (context.AvoidZoneOfControl && toMapNode.TroopData.IsInZoneOfControl)
            {
                cost += toMapNode.TroopData.ZoneOfControlTroops.Count * minCost;
            }

            if (context.AvoidDangerousMapEntities && toMapNode.MapEntityData.IsDangerous)
            {
                // Each Dangerous entry in the type list adds one penalty unit; entries of other
                // types add nothing.
                foreach (var type in toMapNode.MapEntityData.MapEntityTypes)
                {
                    switch (type)
                    {
                        case MapEntityType.Dangerous:
                            cost += minCost;
                            break;
                    }
                }
            }

            return cost;
        }

        protected int IndexOf(Vector2Int position)
        {
            // Row-major layout: position (3, 2) maps to 2 * Width + 3. No bounds check is made, so
            // positions off the grid give indices outside or wrapped across rows.
            return (position.y * Width) + position.x;
        }

        public void Dispose()
        {
            // Unsubscribing keeps the map cache from calling back into this disposed instance.
            _mapCache.OnInitialized -= HandleOnInitialized;

            _nodes = null;
            _nodeStatus = null;
        }
    }
}
