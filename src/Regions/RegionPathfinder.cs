/*
 * Finds a route between two map regions for a commander with an A* search over a graph whose links
 * are region edges and doors, including portal doors that lead to their teleport targets. FindPath
 * resets the injected pool, expands regions in priority order and records each region's cost and
 * predecessor in the pool's dictionaries. It then hands the goal node to CreateAndOptimizePath,
 * which walks the predecessors back to the start and may swap the recorded edge or door for one
 * nearer the commander's route. The pool is one shared object that FindPath clears at the start
 * and end of every call, so its contents are only meaningful during a search.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Priority_Queue;
using SongsOfConquest.Common.Ai;
using SongsOfConquest.Common.Ai.Adventure;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Regions
{
	/// <summary>
	/// Records how a path node was entered; only the field that matches EntranceType carries data,
	/// and the other is left at its default.
	/// </summary>
	public struct RegionConnectionReference
	{
		public EntranceType EntranceType;
		public Edge Edge;
		public Door Door;

		public RegionConnectionReference(Door door)
		{
			EntranceType = EntranceType.FromDoor;
			Edge = default;
			Door = door;
		}

		public RegionConnectionReference(Edge edge)
		{
			EntranceType = EntranceType.FromEdge;
			Edge = edge;
			Door = default;
		}
	}

	/// <summary>
	/// Equality and hash depend only on Region, so two different node objects for the same region
	/// count as the same key in the pool's dictionaries. FindPath relies on this when it spawns a
	/// fresh node per neighbour and uses it to look up cost and predecessor.
	/// </summary>
	public class RegionPathNode<T> : FastPriorityQueueNode, IEquatable<RegionPathNode<T>> where T : new()
	{
		public IRegion<T> Region;
		public float TravelCost;
		public RegionConnectionReference Connection;

		public bool Equals(RegionPathNode<T> other)
		{
			return Equals(Region, other.Region);
		}

		public override bool Equals(object obj)
		{
			if (ReferenceEquals(null, obj)) return false;
			if (ReferenceEquals(this, obj)) return true;
			if (obj.GetType() != this.GetType()) return false;
			return Equals((RegionPathNode<T>) obj);
		}

		/// <summary>
		/// Hash is the region Id, or 0 for a node with no region, such as a freshly spawned or
		/// despawned one.
		/// </summary>
		public override int GetHashCode()
		{
			if (Region == null)
			{
				return 0;
			}

			return Region.Id;
		}
	}

	/// <summary>
	/// Reuses node objects between searches and holds the working collections of one search. Every
	/// node handed out by SpawnNode stays listed in ActiveNodes until ResetPool returns it to
	/// InactiveNodes.
	/// </summary>
	public class RegionPathfinderPool<T> : IDisposable where T : new()
	{
		public Queue<RegionPathNode<T>> InactiveNodes = new Queue<RegionPathNode<T>>();
		public List<RegionPathNode<T>> ActiveNodes = new List<RegionPathNode<T>>();

		/// <summary>
		/// Starts with room for 200 nodes; FindPath resizes it when the region count is larger.
		/// </summary>
		public FastPriorityQueue<RegionPathNode<T>> PriorityQueue = new FastPriorityQueue<RegionPathNode<T>>(200);
		public Dictionary<RegionPathNode<T>, RegionPathNode<T>> CameFromDict = new Dictionary<RegionPathNode<T>, RegionPathNode<T>>();
		public Dictionary<RegionPathNode<T>, float> CostSoFarDict = new Dictionary<RegionPathNode<T>, float>();
		public List<IRegion<T>> TemporaryNeighbourFiller = new List<IRegion<T>>();

		/// <summary>
		/// Takes a recycled node when one is queued, otherwise allocates one, and tracks it as
		/// active so the next ResetPool can reclaim it.
		/// </summary>
		public RegionPathNode<T> SpawnNode()
		{
			RegionPathNode<T> node = null;
			if (InactiveNodes.Count == 0)
			{
				node = new RegionPathNode<T>();
			}
			else
			{
				node = InactiveNodes.Dequeue();
			}
			ActiveNodes.Add(node);

			return node;
		}

		/// <summary>
		/// Clears region, cost and connection so a recycled node carries nothing from the previous
		/// search. It does not remove the node from ActiveNodes; ResetPool clears that list
		/// afterwards.
		/// </summary>
		public void DespawnNode(RegionPathNode<T> node)
		{
			node.Connection.Door = Door.Invalid;
			node.Connection.Edge = Edge.Invalid;
			node.Connection.EntranceType = EntranceType.FromEdge;
			node.TravelCost = 0;
			node.Region = null;
			InactiveNodes.Enqueue(node);
		}

		/// <summary>
		/// Despawns every active node, then empties the queue, both dictionaries and the scratch
		/// neighbour list, leaving only recycled nodes behind.
		/// </summary>
		public void ResetPool()
		{
			if (ActiveNodes.Count > 0)
			{
				for (var i = ActiveNodes.Count - 1; i >= 0; i--)
				{
					DespawnNode(ActiveNodes[i]);
				}
			}
			ActiveNodes.Clear();
			PriorityQueue.Clear();
			CameFromDict.Clear();
			CostSoFarDict.Clear();
			TemporaryNeighbourFiller.Clear();
		}

		/// <summary>
		/// Only resets; pooled nodes stay in InactiveNodes for later use.
		/// </summary>
		public void Dispose()
		{
			ResetPool();
		}
	}

	public class RegionPathfinder<T> where T : new()
	{
		/// <summary>
		/// Optional dependency. When it is null, no door counts as dangerous, portal targets are
		/// not added as neighbours and door refinement in CreateAndOptimizePath is skipped with a
		/// warning.
		/// </summary>
		[InjectOptional]
		private IAiTerrain _aiTerrain;

		[Inject]
		private ICommonAdventureFacade _facade;

		[Inject]
		private IRegionManager<T> _regionManager;

		[Inject]
		private RegionPathfinderPool<T> _pathfinderPool;

		/// <summary>
		/// Returns nodes ordered from start to goal, each holding its region, the cost accumulated
		/// to reach it and the connection used to enter it. Returns an empty sequence for a null
		/// endpoint, for the same start and goal, or when the goal is unreachable. Any cost
		/// function left null falls back to its default.
		/// </summary>
		public IEnumerable<RegionPathNode<T>> FindPath(IRegion<T> from, IRegion<T> to, ICommanderState commander, Vector2Int targetPosition,
			Func<IRegion<T>, int> customRegionTraversalCost = null,
			Func<Door, int> customDoorTraversalCost = null,
			Func<Edge, int> customEdgeTraversalCost = null
			)
		{
			Func<IRegion<T>, int> doGetRegionTraversalCost = customRegionTraversalCost ?? DefaultRegionTraversalCost;
			Func<Door, int> doGetDoorTraversalCost = customDoorTraversalCost ?? DefaultDoorTraversalCost;
			Func<Edge, int> doGetEdgeTraversalCost = customEdgeTraversalCost ?? DefaultEdgeTraversalCost;

			if (from == null || to == null)
			{
				return Enumerable.Empty<RegionPathNode<T>>();
			}

			if (from.Id == to.Id)
			{
				UnityEngine.Debug.LogError($"Trying to region pathfind to the same region:{from.Id}");
				return Enumerable.Empty<RegionPathNode<T>>();
			}

			// The priority queue does not grow by itself, so it is resized to hold one node per
			// region.
			if (_pathfinderPool.PriorityQueue.MaxSize < _regionManager.Data.All.Count)
			{
				_pathfinderPool.PriorityQueue.Resize(_regionManager.Data.All.Count);
			}

			// Clears whatever the previous search left before seeding the start node.
			_pathfinderPool.ResetPool();
			var startNode = _pathfinderPool.SpawnNode();
			startNode.Region = from;

			RegionPathNode<T> endNode = null;

			// The start node has no predecessor; path reconstruction stops when it reaches this
			// node.
			_pathfinderPool.CameFromDict.Add(startNode, null);
			_pathfinderPool.CostSoFarDict.Add(startNode, 0);
			_pathfinderPool.PriorityQueue.Enqueue(startNode, 0);

			while (_pathfinderPool.PriorityQueue.Count > 0)
			{
				var current = _pathfinderPool.PriorityQueue.Dequeue();
				if (current.Region.Equals(to))
				{
					endNode = current;
					break;
				}

				// Find neighbouring regions and calculate the costs to traverse them
				foreach (var edge in current.Region.Edges)
				{
					// For each edge, only the first region across it that is not the current
					// region is taken, and only if at least one edge position is the commander's
					// own tile or a valid move destination for its team.
					IRegion<T> nextEdgeNeighbour = null;
					var edgeNeighbourNodes = _regionManager.Data.GetFromEdge(edge);
					foreach (var neighbour in edgeNeighbourNodes)
					{
						if (neighbour.Id == current.Region.Id)
						{
							continue;
						}

						// Edge positions are extracted from the edge hash.
						var regionEdgeData = RegionUtilities.ExtractEdgeData(edge.Hash);
						var validMove = false;
						foreach (var position in regionEdgeData.Positions)
						{
							if (position == commander.Position || _facade.Level.IsValidMoveDestination(commander.TeamId, position))
							{
								validMove = true;
								break;
							}
						}

						if (!validMove)
						{
							continue;
						}

						nextEdgeNeighbour = neighbour;
						break;
					}

					// A node is spawned even when no neighbour qualified; it then has a null
					// region, fails the check below and is reclaimed at the next reset.
					var edgeNextNode = _pathfinderPool.SpawnNode();
					edgeNextNode.Region = nextEdgeNeighbour;
					if (nextEdgeNeighbour != null && !nextEdgeNeighbour.IsDisposed && !_pathfinderPool.PriorityQueue.Contains(edgeNextNode))
					{
						// Cost adds the neighbour's region cost and the crossing cost. Example
						// with defaults: cost so far 17, neighbour spanning x 0..4 and y 0..2
						// gives width 5 plus height 3 = 8, plus 9 for the edge, so 34.
						var newCost = _pathfinderPool.CostSoFarDict[current] + doGetRegionTraversalCost(nextEdgeNeighbour) + doGetEdgeTraversalCost(edge);
						// A region is recorded only the first time it is reached or when this
						// route is cheaper than the stored one.
						if (!_pathfinderPool.CostSoFarDict.ContainsKey(edgeNextNode) || newCost < _pathfinderPool.CostSoFarDict[edgeNextNode])
						{
							AddRegionToPathfindQueue(to, _pathfinderPool.CostSoFarDict ,edgeNextNode, newCost, _pathfinderPool.CameFromDict, current, edge.Hash,
								EntranceType.FromEdge, DoorType.None, nextEdgeNeighbour, _pathfinderPool.PriorityQueue);
						}
					}
				}

				// Doors the commander's team cannot pass, or that the AI terrain marks as
				// dangerous, are never expanded.
				foreach (var door in current.Region.Doors)
				{
					if (!IsAllowedThrough(commander, door) || IsDoorDangerous(commander, door))
						continue;

					_pathfinderPool.TemporaryNeighbourFiller.Clear();
					// The scratch list is cleared before filling because it is shared across doors
					// and iterations.
					FillNeighboursFromDoor(commander, current.Region, door, _pathfinderPool.TemporaryNeighbourFiller);
					foreach (var nextEdgeNeighbour in _pathfinderPool.TemporaryNeighbourFiller)
					{
						// Portal targets may resolve to no region, so null and disposed regions
						// are skipped.
						if (nextEdgeNeighbour == null || nextEdgeNeighbour.IsDisposed)
							continue;

						var doorNextNode = _pathfinderPool.SpawnNode();
						doorNextNode.Region = nextEdgeNeighbour;
						if (_pathfinderPool.PriorityQueue.Contains(doorNextNode))
							continue;

						// Same cost rule as for edges, with the door crossing cost in place of the
						// edge cost.
						var newCost = _pathfinderPool.CostSoFarDict[current] + doGetRegionTraversalCost(nextEdgeNeighbour) +
							doGetDoorTraversalCost(door);
						if (!_pathfinderPool.CostSoFarDict.ContainsKey(doorNextNode) || newCost < _pathfinderPool.CostSoFarDict[doorNextNode])
						{
							AddRegionToPathfindQueue(to, _pathfinderPool.CostSoFarDict, doorNextNode, newCost, _pathfinderPool.CameFromDict, current,
								door.Hash, EntranceType.FromDoor, door.DoorType, nextEdgeNeighbour, _pathfinderPool.PriorityQueue);
						}
					}
				}

				_pathfinderPool.TemporaryNeighbourFiller.Clear();
			}

			// No path: the pool is reset here too so nothing from this search survives.
			if (endNode == null)
			{
				_pathfinderPool.ResetPool();
				return Enumerable.Empty<RegionPathNode<T>>();
			}

			// The path must be built before the reset because it reads CameFromDict; it consists
			// of new node objects, so resetting the pool does not wipe the returned data.
			var pathNodes = CreateAndOptimizePath(commander, startNode, endNode, targetPosition, _pathfinderPool);
			_pathfinderPool.ResetPool();
			return pathNodes;
		}

		/// <summary>
		/// Combines the region manager's door neighbours with any portal targets reachable through
		/// the same door.
		/// </summary>
		private void FillNeighboursFromDoor(ICommanderState commander, IRegion<T> region, Door door, List<IRegion<T>> neighbours)
		{
			_regionManager.Data.FillNeighboursFromDoor(region, door, neighbours);
			AddVirtualNeighbours(commander, region, door, neighbours);
		}

		private bool IsAllowedThrough(ICommanderState commander, Door door)
		{
			return _facade.IsPassable(door, commander.TeamId);
		}

		/// <summary>
		/// Returns false when there is no AI terrain to ask.
		/// </summary>
		private bool IsDoorDangerous(ICommanderState commander, Door door)
		{
			return _aiTerrain != null && _aiTerrain.IsDoorDangerous(commander, door);
		}

		/// <summary>
		/// Walks CameFromDict from the goal back to the start. While walking, next is the node one
		/// step closer to the goal and previous the node two steps closer, so each choice can look
		/// toward where the path goes next. Each step appends a new node object, and the list is
		/// reversed at the end.
		/// </summary>
		private IEnumerable<RegionPathNode<T>> CreateAndOptimizePath(ICommanderState commander, RegionPathNode<T> startNode, RegionPathNode<T> endNode, Vector2Int targetPosition, RegionPathfinderPool<T> pathfinderPool)
		{
			var path = new List<RegionPathNode<T>>();
			var current = endNode; // Start from the goal node
			RegionPathNode<T> next = null;
			RegionPathNode<T> previous = null;
			var failSafeCounter = 0;
			// The walk is capped at ten times the number of recorded predecessors and throws when
			// the cap is reached.
			var failSafeMax = pathfinderPool.CameFromDict.Count * 10;

			while (!current.Equals(startNode))
			{
				if (failSafeCounter >= failSafeMax)
				{
					throw new Exception($"Could not find region path between region {startNode.Region.Id} to region {endNode.Region.Id}. The failsafe counter hit. This should not happen and there is something wrong with the system.");
				}

				var connection = current.Connection;
				var nextRegion = current.Region;
				// Edge refinement applies when this node was entered by an edge and the node after
				// it (toward the goal) was also entered by an edge or does not exist.
				if (current.Connection.EntranceType == EntranceType.FromEdge && (next == null || next.Connection.EntranceType == EntranceType.FromEdge))
				{
					// If we came from an edge we need to figure out the most optimal edge between this region and the source

					if (next == null)
					{
						// If no next node and current node's connection was to another region there is no next node to compare to find the best edge from
						// Therefore, we get the best edge by comparing our current destination with the edges in the current node's region
						var nearestEdge = FindNearestEdge(commander, current, null, targetPosition);
						connection = new RegionConnectionReference(nearestEdge);
					}
					else
					{
						// Otherwise, we compare the region of the current node with the one we chose from and the next node's destination to figure out the optimal edge
						var nearestEdge = FindNearestEdge(commander, current, next, null);
						connection = new RegionConnectionReference(nearestEdge);
					}
				}
				else if (!current.Equals(endNode) && current.Region.IsDoorRegion && current.Region.Door.DoorType != DoorType.Hostile && next != null && !next.Region.IsDoorRegion) // We don't need to consider start or end nodes to optimize
				{
					// If the next region is an edge region, which means we will be traveling along an edge in this region chunk, we need to reorder the door and the region its ported to
					// to optimize that we find the shortest path to and from that door location under the regions constraints of collision and closest edge
					// We will then order the door region as the current node and set the door connection accordingly

					var previousNode = pathfinderPool.CameFromDict[current];
					// previousNode is the predecessor of the current door region, one step toward
					// the start.
					if (_aiTerrain == null)
					{
						// aiTerrain is optional, therefore it might be null. If there's no aiTerrain there's also no edge/door data to adjust position
						UnityEngine.Debug.LogWarning($"Lacking data to fine tune edges/doors between regions {current.Region.Id} and {previousNode.Region.Id}. Can result in suboptimal path");
					}
					else if (!previousNode.Region.IsDoorRegion)
					{
						// Arguments are shifted by one role: the region before the door region,
						// the door region itself, the node after it and the node two steps on.
						// targetPosition always has a value here, so the door search can fall back
						// to it when the node two steps on is null.
						var nearestDoor = FindNearestDoor(commander, previousNode, current, next, previous, targetPosition);
						connection = new RegionConnectionReference(nearestDoor);
						// The chosen door's centre is mapped back to a region, which replaces the
						// door region in the output node.
						nextRegion = (IRegion<T>)_aiTerrain.GetRegion(_aiTerrain.GetDoorCenterPosition(nearestDoor));
					}
				}

				// A new node is built instead of editing the pool's node, so the pool can reset
				// without touching the result.
				var path_node = new RegionPathNode<T>()
				{
					Connection = connection,
					Region = nextRegion,
					TravelCost = current.TravelCost,
				};
				path.Add(path_node);

				// Shifts the window one step toward the start.
				previous = next;
				next = current;
				current = pathfinderPool.CameFromDict[current];
				failSafeCounter++;
			}
			// Add the start node as the first node
			path.Add(new RegionPathNode<T>
			{
				Connection = startNode.Connection,
				Region = startNode.Region,
				TravelCost = startNode.TravelCost,
			});
			// Reversed so the start region comes first and the goal last.
			path.Reverse();
			return path;
		}

		/// <summary>
		/// With a position given, picks the edge of the current region whose reachable position
		/// lies nearest to that position. Without a position, it considers only edges bordering the
		/// neighbour node's region and measures every pair of that neighbour's entry-edge positions
		/// and candidate positions. A given position takes precedence even if a neighbour node is
		/// also given. If nothing qualifies, the node's recorded edge is kept.
		/// </summary>
		private Edge FindNearestEdge(ICommanderState commander, RegionPathNode<T> currentNode, RegionPathNode<T> previousNode, Vector2Int? previousPosition = default)
		{
			if (previousNode == null && !previousPosition.HasValue)
			{
				throw new ArgumentException("There must be either a previous node or previous position provided");
			}

			var previosRegionEdgeData = previousNode == null ? default : RegionUtilities.ExtractEdgeData(previousNode.Connection.Edge.Hash);
			var possibleEdges = currentNode.Region.Edges;
			var closestEdge = currentNode.Connection.Edge;
			var edgeMinDist = float.MaxValue;

			foreach (var possibleEdge in possibleEdges)
			{
				if (previousPosition != null)
				{
					// If no previous node we use the provided previous position to find the closest edge
					var nextPosition = previousPosition.Value;
					var regionEdgeData = RegionUtilities.ExtractEdgeData(possibleEdge.Hash);
					foreach (var regionEdge in regionEdgeData.Positions)
					{
						if (regionEdge == commander.Position || _facade.Level.IsValidMoveDestination(commander.TeamId, regionEdge))
						{
							// Straight-line distance. Example: target (10,4) and reachable
							// positions (7,4) and (10,8) give 3 and 4, so the edge holding (7,4)
							// is chosen.
							var distance = Vector2Int.Distance(nextPosition, regionEdge);
							if (distance < edgeMinDist)
							{
								edgeMinDist = distance;
								closestEdge = possibleEdge;
							}
						}
					}
				}
				else
				{
					// Otherwise we determine proximity to the next neighbour node via edges

					var neighbourNodes = _regionManager.Data.GetFromEdge(possibleEdge);
					// Edges that do not touch the neighbour region cannot lead there.
					if (!neighbourNodes.Contains(previousNode.Region))
						continue;

					var regionEdgeData = RegionUtilities.ExtractEdgeData(possibleEdge.Hash);
					foreach (var previousRegionEdge in previosRegionEdgeData.Positions)
					{
						foreach (var regionEdge in regionEdgeData.Positions)
						{
							if (regionEdge == commander.Position || _facade.Level.IsValidMoveDestination(commander.TeamId, regionEdge))
							{
								var distance = Vector2Int.Distance(previousRegionEdge, regionEdge);
								if (distance < edgeMinDist)
								{
									edgeMinDist = distance;
									closestEdge = possibleEdge;
								}
							}
						}
					}
				}
			}

			return closestEdge;
		}

		/// <summary>
		/// Candidate doors are the doors of the region passed as previousNode, limited to passable,
		/// non-dangerous doors that lead to the region passed as nextNode. Each door's centre is
		/// measured against the entry-edge positions of previousPreviousNode, or against the given
		/// position when that node is null. If no door qualifies, the current node's recorded door
		/// is kept.
		/// </summary>
		private Door FindNearestDoor(ICommanderState commander, RegionPathNode<T> nextNode, RegionPathNode<T> currentNode, RegionPathNode<T> previousNode,
			RegionPathNode<T> previousPreviousNode, Vector2Int? previousPreviousPosition = default)
		{
			if (nextNode == null || currentNode == null || previousNode == null || (previousPreviousNode == null && !previousPreviousPosition.HasValue))
			{
				throw new ArgumentException("There must be a next, current, and a previous node, and a previous previous node or previous previous position provided");
			}

			var previosRegionEdgeData = previousPreviousNode == null ? default : RegionUtilities.ExtractEdgeData(previousPreviousNode.Connection.Edge.Hash);
			var possibleDoors = previousNode.Region.Doors;
			var closestDoor = currentNode.Connection.Door;
			var doordMinDist = float.MaxValue;

			foreach (var possibleDoor in possibleDoors)
			{
				if (!IsAllowedThrough(commander, possibleDoor) || IsDoorDangerous(commander, possibleDoor))
					continue;

				// A door the region manager has no neighbour list for is skipped.
				var neighbourNodes = _regionManager.Data.GetFromDoor(possibleDoor);
				if (neighbourNodes == null || !neighbourNodes.Contains(nextNode.Region))
					continue;

				var doorCenterPosition = _aiTerrain.GetDoorCenterPosition(possibleDoor);

				if (previousPreviousNode != null)
				{
					foreach (var previousRegionEdge in previosRegionEdgeData.Positions)
					{
						var distance = Vector2Int.Distance(previousRegionEdge, doorCenterPosition);
						if (distance < doordMinDist)
						{
							doordMinDist = distance;
							closestDoor = possibleDoor;
						}
					}
				}
				else
				{
					// If no previous node we use the provided previous position to find the closest door
					var nextPosition = previousPreviousPosition.Value;
					var distance = Vector2Int.Distance(nextPosition, doorCenterPosition);
					if (distance < doordMinDist)
					{
						doordMinDist = distance;
						closestDoor = possibleDoor;
					}
				}
			}

			return closestDoor;
		}

		/// <summary>
		/// Flat cost for crossing any door.
		/// </summary>
		public static int DefaultDoorTraversalCost(Door door)
		{
			return 9;
		}

		/// <summary>
		/// Flat cost for crossing any edge; it equals the door cost, so neither connection kind is
		/// preferred.
		/// </summary>
		public static int DefaultEdgeTraversalCost(Edge edge)
		{
			return 9;
		}

		// Default function for calculating the cost of moving to another region
		public int DefaultRegionTraversalCost(IRegion<T> region)
		{
			// Bounds are inclusive. Example: Min (2,3) and Max (5,3) give width 4 and height 1, so
			// the cost is 5.
			int width = region.Max.x - region.Min.x + 1;
			int height = region.Max.y - region.Min.y + 1;
			return width + height; // Base cost is 1 for each tile movement
		}

		/// <summary>
		/// Stores the new cost and predecessor, copies the cost onto the node and rebuilds its
		/// connection from the hash and entrance type before enqueueing it.
		/// </summary>
		private static void AddRegionToPathfindQueue(IRegion<T> to, Dictionary<RegionPathNode<T>, float> costSoFarDict, RegionPathNode<T> nextNode, float newCost,
			Dictionary<RegionPathNode<T>, RegionPathNode<T>> cameFromDict, RegionPathNode<T> current, uint nextConnectionHash,
			EntranceType entranceType, DoorType doorType, IRegion<T> next, FastPriorityQueue<RegionPathNode<T>> queue)
		{
			costSoFarDict[nextNode] = newCost;
			cameFromDict[nextNode] = current;
			nextNode.TravelCost = newCost;

			nextNode.Connection = entranceType switch
			{
				EntranceType.FromEdge => new RegionConnectionReference(new Edge(nextConnectionHash)),
				EntranceType.FromDoor => new RegionConnectionReference(new Door(doorType, nextConnectionHash)),
				_ => throw new ArgumentOutOfRangeException(nameof(entranceType), entranceType, null)
			};

			// The goal region is enqueued with priority 0, so it is dequeued ahead of any node
			// with a positive priority and the search ends on the next iteration.
			var priorityRegionMultiplier = next.Id == to.Id ? 0f : 1f;
			queue.Enqueue(nextNode, (newCost + GetHeuristic(to, next)) * priorityRegionMultiplier);
		}

		/// <summary>
		/// Manhattan distance between the first tile of each region. Example: tiles (0,0) and (3,5)
		/// give 3 + 5 = 8. Both regions need at least one tile.
		/// </summary>
		private static float GetHeuristic(IRegion<T> a, IRegion<T> b)
		{
			var aPos = a.Tiles[0];
			var bPos = b.Tiles[0];
			return Mathf.Abs(aPos.x - bPos.x) + Mathf.Abs(aPos.y - bPos.y);
		}

		/// <summary>
		/// Adds the regions at a portal door's teleport targets that are available to the
		/// commander's team. It does nothing without AI terrain, for non-portal doors, or for a
		/// broken portal entity.
		/// </summary>
		private void AddVirtualNeighbours(ICommanderState commander, IRegion<T> region, Door door, List<IRegion<T>> virtualNeighbours)
		{
			// As we're only getting virtual neighbours for the pathfinder we don't need to handle this when there's no aiTerrain
			if (_aiTerrain == null)
				return;

			// A door not listed on the region is logged as an error and contributes no portal
			// neighbours.
			if (!region.Doors.Contains(door))
			{
				UnityEngine.Debug.LogError($"Door {door.Hash} is not listed as connected to region {region.Id}");
				return;
			}

			if (door.DoorType != DoorType.Portal)
				return;

			// The door hash is used as the map entity id of the portal.
			var entity = _facade.MapEntities.Get((int) door.Hash);
			if (entity.IsBroken())
				return;

			if(!entity.TryGetComponent<ITeleportComponent>(out var teleportComponent))
			{
				UnityEngine.Debug.LogError($"Found a door/entity (Id:{door.Hash}) registered as a portal but it had no teleport component");
				return;
			}

			if (!teleportComponent.TryGetTargets(out TeleportInteractionResult[] targets, commander.TeamId))
				return;

			foreach (var target in targets)
			{
				// Each target location is mapped to its region through the AI terrain; a null
				// result is skipped by the caller.
				virtualNeighbours.Add((IRegion<T>)_aiTerrain.GetRegion(target.location));
			}
		}
	}

	public static class RegionPathfinderExtensions
	{
		/// <summary>
		/// A hash of 0 on the field that matches the entrance type counts as no connection.
		/// </summary>
		public static bool IsValid(this RegionConnectionReference connection)
		{
			return connection.EntranceType switch
			{
				EntranceType.FromEdge => connection.Edge.Hash != 0,
				EntranceType.FromDoor => connection.Door.Hash != 0,
				_ => throw new ArgumentOutOfRangeException()
			};
		}
		/// <summary>
		/// A found path holds at least the start and goal nodes, so one node or fewer means no
		/// path. The sequence is enumerated to count it.
		/// </summary>
		public static bool FoundPath<T>(this IEnumerable<RegionPathNode<T>> pathNodes) where T : new()
		{
			return pathNodes.Count() > 1;
		}
	}
}
