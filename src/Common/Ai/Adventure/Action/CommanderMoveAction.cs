/*
 * Pooled AI move action that picks, from the candidate destinations, the one with the shortest
 * path for a commander, then moves as far along that path as the commander's moves left allow.
 * Reinitialize stores the inputs and clears the cache flag. The first read of Position,
 * ReachablePosition, Path or PenaltyScore runs CachePosition, which may filter out occupied
 * destinations, then finds a path, the last reachable point on it and a step cost. The adjacency
 * properties and PenaltyScore let callers score the move, and Execute issues one Move command to
 * the reachable point.
 */
using System.Linq;
using Fennelia.Pathfinding;
using SongsOfConquest.Common.Gamestate;
using Unity.Mathematics;
using UnityEngine;
using Zenject;
using Async = Fennelia.Utilities.Async;

namespace SongsOfConquest.Common.Ai.Adventure.Action
{
    public class CommanderMoveAction : AbstractPoolableAdventureAction, IReinitializable<ICommanderState, Vector2Int[], bool>
    {
        [Inject] private ICommonAdventureFacade _adventureFacade;

        private ICommanderState _commander;

        /// <summary>
        /// False after Reinitialize and set by CachePosition, so the search runs at most once per
        /// Reinitialize, even when it finds nothing.
        /// </summary>
        private bool _isPositionCached;

        private Vector2Int[] _potentialDestinations;
        /// <summary>
        /// _position is the chosen destination. _reachablePosition is the furthest point on the
        /// path the commander can reach with MovesLeft, or the commander's own position when no
        /// further point is reachable.
        /// </summary>
        private Vector2Int? _position;
        private Vector2Int? _reachablePosition;
        private PathNode[] _path;
        private float _pathCost;
        /// <summary>
        /// When this is set, CachePosition drops destinations held by a commander from a
        /// non-partner team before pathfinding.
        /// </summary>
        private bool _careAboutZoC;

        public override int InitialPoolCount => 64;

        /// <summary>
        /// False when no path was found, or when the reachable point is the commander's own tile,
        /// since then the move would not advance.
        /// </summary>
        public override bool CanExecute =>
            Position != null &&
            ReachablePosition != null &&
            ReachablePosition != _commander.Position;

        public Vector2Int? Position
        {
            get
            {
                if (!_isPositionCached)
                {
                    CachePosition();
                }

                return _position;
            }
        }
        
        /// <summary>
        /// Returns the array as currently stored. After caching with _careAboutZoC, this is the
        /// filtered array.
        /// </summary>
        public Vector2Int[] PotentialPositions => _potentialDestinations;

        public Vector2Int? ReachablePosition
        {
            get
            {
                if (!_isPositionCached)
                {
                    CachePosition();
                }

                return _reachablePosition;
            }
        }

        public PathNode[] Path
        {
            get
            {
                if (!_isPositionCached)
                {
                    CachePosition();
                }

                return _path;
            }
        }

        private void CachePosition()
        {
            // The outputs are cleared first, so a failed search leaves Position, ReachablePosition
            // and Path null and the cost at 0.
            _position = null;
            _reachablePosition = null;
            _path = null;
            _pathCost = 0;

            if (_careAboutZoC)
            {
                // A destination is kept if no commander stands there or the one there is on a
                // partnered team. The filtered result replaces _potentialDestinations itself.
                _potentialDestinations = _potentialDestinations.Where(pd =>
                {
                    var commanderAtPoint = _adventureFacade.Commanders.GetAtPoint(_commander.TeamId, pd);
                    if (commanderAtPoint == null)
                        return true;

                    return _adventureFacade.Teams.IsInPartnership(_commander.TeamId, commanderAtPoint.TeamId);
                }).ToArray();
            }

            // The search runs over all remaining destinations at once. pos is the destination the
            // returned path leads to.
            if (_adventureFacade.Level.TryGetShortestPathToPoints(_commander.TeamId, _commander.Position, _potentialDestinations, out var pos, out var path))
            {
                if (path.Any())
                {
                    // canPassThrough is true when the travel cost at the destination is infinite.
                    // It is passed on to the reachable-point search.
                    var canPassThrough = float.IsInfinity(_adventureFacade.Level.GetTravelCost(_commander.TeamId, pos));
                    if (_adventureFacade.Level.TryGetLastReachablePointInPath(path, _commander.TeamId, canPassThrough, _commander.MovesLeft, out int2 reachablePosition,
                        out float moveCost))
                    {
                        _reachablePosition = reachablePosition.ToVector2Int();
                    }
                }
                
                // A path was found, but it is empty or no point on it is reachable, so the
                // reachable point falls back to the commander's tile, which makes CanExecute
                // false.
                if (_reachablePosition == null)
                {
                    _reachablePosition = _commander.Position;
                }

                _position = pos;
                _path = path;
                if (_path != null && _path.Length > 0)
                {
                    // Every node adds cost, the first one included, because currentPosition starts
                    // on it and so adds 1. A diagonal step, where x and y both change, adds 1.4
                    // and any other step adds 1. For the path (0,0),(1,1),(2,1) the cost is 1 +
                    // 1.4 + 1 = 3.4.
                    int2 currentPosition = new int2(_path.First().point);
                    foreach (var node in _path)
                    {
                        if (node.point.x != currentPosition.x && node.point.y != currentPosition.y)
                        {
                            _pathCost += 1.4f;
                        }
                        else
                        {
                            _pathCost += 1;
                        }
                        currentPosition = node.point;
                    }
                }
            }

            _isPositionCached = true;
        }

        /// <summary>
        /// Returns 0 when already adjacent through a path of at most two nodes, float.MaxValue when
        /// there is no path, and otherwise the path cost divided by 100. The example path above
        /// scores 0.034.
        /// </summary>
        public float PenaltyScore
        {
            get
            {
                if (!_isPositionCached)
                {
                    CachePosition();
                }

                //Only penalizes not moving if the target tile is on the minimum range.
                if (IsStandingNextTo)
                {
                    return 0f;
                }
                else if (Path == null)
                {
                    return float.MaxValue;
                }

                return _pathCost / 100;
            }
        }

        public bool IsReachable => Path != null;

        public bool IsStandingNextTo
        {
            get
            {
                if (Position != null && IsReachable)
                {
                    // A path of two or fewer nodes means the destination is at most one step away.
                    // Adjacency is then confirmed with the elevation-aware neighbour test.
                    if (Path.Length <= 2)
                    {
                        return _adventureFacade.Level.AreNeighboursWithValidElevationDifference(_commander.Position, Position.Value);
                    }
                }

                return false;
            }
        }

        public bool IsStandingNextToAfterExecution
        {
            get
            {
                // The commander must already neighbour the destination. After that, the result is
                // true if the path is empty or if the commander stands on its last or
                // second-to-last node.
                if (Position == null || !IsReachable || !_adventureFacade.Level.AreNeighboursWithValidElevationDifference(_commander.Position, Position.Value))
                {
                    return false;
                }

                if (_path.Length == 0)
                {
                    return true;
                }

                var commanderPosition = _commander.Position.ToInt2();
                if (_path.Length > 0 && _path[_path.Length - 1].point.x == commanderPosition.x && _path[_path.Length - 1].point.y == commanderPosition.y)
                {
                    return true;
                }

                if (_path.Length > 1 && _path[_path.Length - 2].point.x == commanderPosition.x && _path[_path.Length - 2].point.y == commanderPosition.y)
                {
                    return true;
                }

                return false;
            }
        }

        public bool EstimateIfWillStandNextToAfterMove
        {
            get
            {
                if (Position != null && ReachablePosition != null)
                {
                    // Adjacency after the move is predicted by testing the destination against the
                    // reachable point rather than the commander's current position.
                    return _adventureFacade.Level.AreNeighboursWithValidElevationDifference(Position.Value, ReachablePosition.Value);
                }

                return false;
            }
        }

        public void Reinitialize(ICommanderState commander, Vector2Int[] potentialDestinations, bool careAboutZoC)
        {
            // Clearing the flag forces the next property read to recompute for the new commander
            // and destinations.
            _isPositionCached = false;
            _commander = commander;
            _potentialDestinations = potentialDestinations;
            _careAboutZoC = careAboutZoC;
        }

        public override void Reset()
        {
            _commander = null;
            _position = null;
            _reachablePosition = null;
            _potentialDestinations = null;
        }

        public override Async Execute()
        {
            // Reading ReachablePosition runs CachePosition if needed, so Execute works even when
            // no property was read beforehand.
            if (ReachablePosition != null)
            {
                _adventureFacade.Commands.Move(_commander.Id, ReachablePosition.Value);
            }
            else
            {
                UnityEngine.Debug.LogError($"{nameof(CommanderMoveAction)} was tasked with moving commander with id: {_commander.Id}. But was not able to determine a reachable position");
            }

            return Async.MakePrecompleted();
        }
    }
}
