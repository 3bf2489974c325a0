/*
 * Pushes commanders off a set of points onto nearby tiles. The builder gathers commanders that are
 * non-empty, alive, not stored in a building and standing on a listed point, optionally leaving
 * out partners of the responsible team. For each commander it scores reachable tiles within radius
 * 4 by travel cost to the tile plus cost from the tile to RequiredReachablePoint, then picks the
 * cheapest. The chosen tile is reserved so later commanders avoid it. If no tile qualifies, a
 * spawn-point lookup among the eight neighbours is used instead. Each move is emitted directly as
 * a MoveCommanderCommand response.
 */
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using Fennelia.Pathfinding;
using System.Collections.Generic;
using SongsOfConquest.Common.Map;
using UnityEngine;
using System;
using SongsOfConquest.Common.Gamestate;
using System.Linq;
using Zenject;

namespace SongsOfConquest.Common.Adventure
{
    public class MoveCommandersFromPointsCommand : ICommandContainer
    {
        public class Request : ICommandRequest
        {
            public int TeamIdResponsibleForMove;
            public List<Vector2Int> Points;
            /// <summary>
            /// Every chosen destination must still have a fully traversable path to this point,
            /// unless the fallback is used.
            /// </summary>
            public Vector2Int RequiredReachablePoint;
            public bool EnemiesOnly;

            public Request(int teamIdResponsibleForMove, List<Vector2Int> points, Vector2Int requiredReachablePoint, 
                bool enemiesOnly = false)
            {
                TeamIdResponsibleForMove = teamIdResponsibleForMove;
                Points = points;
                RequiredReachablePoint = requiredReachablePoint;
                EnemiesOnly = enemiesOnly;
            }
        }

        public class RequestValidator : AbstractCommandRequestValidator<Request>
        {
            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
            {
                // Only server-created requests with at least one point are accepted.
                return new ValidationResult(request.Points != null && request.Points.Count > 0
                    && info.isServerCreatedRequest);
            }
        }


        public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
        {
            [Inject] ICommonAdventureFacade _adventureFacade;

            protected override void Build(Request request, int clientID)
            {
                // The set keeps each commander only once while it is collected.
                HashSet<ICommanderState> commanders = new HashSet<ICommanderState>();
                foreach (var commander in _adventureFacade.Commanders.All)
                {
                    if (!commander.GetIsEmpty() && commander.IsAlive
                        && !commander.IsStoredInBuilding()
                        && request.Points.Contains(commander.Position))
                    {
                        // With EnemiesOnly set, commanders whose team is in partnership with the
                        // responsible team stay where they are.
                        if (request.EnemiesOnly && _adventureFacade.Teams.IsInPartnership(request.TeamIdResponsibleForMove, commander.TeamId))
                        {
                            continue;
                        }
                        commanders.Add(commander);
                    }
                }

                // This copy is seeded with the cleared points, so no commander is moved onto a
                // point being vacated. Each chosen destination is added to it later, and the
                // request's own list is left unchanged.
                var currentlySelectedPoints = new List<Vector2Int>(request.Points);

                List<ValidPointInfo> possibleMoveLocations = new List<ValidPointInfo>();

                foreach (var commander in commanders)
                {
                    possibleMoveLocations.Clear();
                    Vector2Int commanderStartPos = commander.Position;

                    // Candidates are the tiles within a radius of 4 around the commander's
                    // starting position.
                    foreach (var location in _adventureFacade.Level.PointsInCircle(commanderStartPos, 4f))
                    {
                        Vector2Int vector2Int = location.ToVector2Int();
                        if (currentlySelectedPoints.Contains(vector2Int))
                        {
                            continue;
                        }

                        if (!_adventureFacade.Level.IsValidMoveDestination(commander.TeamId, vector2Int))
                            continue;

                        // A candidate is dropped if the path to it is not fully traversable.
                        PathNode[] candidatePath = _adventureFacade.Level.PointsInPath(commander.TeamId, commander.Position, vector2Int);

                        if (candidatePath.IsFullyTraversable() == false)
                            continue;

                        // The score stays 0 for this leg if no last valid end point is found on
                        // the path.
                        float scoreToPoint = 0;
                        if (_adventureFacade.Level.TryGetLastValidEndPoint(candidatePath, commander.TeamId, out PathNode result))
                            scoreToPoint = result.travelCost;

                        // The second leg makes sure the required point can still be reached from
                        // the candidate. For example, costs 3+5=8 lose to 4+2=6.
                        PathNode[] pathToRequired = _adventureFacade.Level.PointsInPath(commander.TeamId, vector2Int,
                        request.RequiredReachablePoint);
                        if (pathToRequired.IsFullyTraversable() == false)
                            continue;

                        if (_adventureFacade.Level.TryGetLastValidEndPoint(pathToRequired, commander.TeamId, out PathNode result2))
                            scoreToPoint += result2.travelCost;

                        possibleMoveLocations.Add(new ValidPointInfo()
                        {
                            Point = vector2Int,
                            Score = scoreToPoint
                        });
                    }

                    if(possibleMoveLocations.Count == 0)
                    {
                        // Fallback when no scored candidate exists. A returned Vector2Int.zero
                        // means no point was found.
                        Vector2Int point = _adventureFacade.Level.TryGetSpawnPoint(commanderStartPos, VectorExtensions.NeighboursRelativeEight, 
                            currentlySelectedPoints, commander.TeamId);

                        if(point == Vector2Int.zero)
                        {
                            Debug.LogWarning($"No free point found for commander with id{commander.Id}");
                            // The commander is logged and left in place, and the loop moves on to
                            // the next one.
                            continue;
                        }

                        possibleMoveLocations.Add(new ValidPointInfo()
                        {
                            Point = point,
                            Score = 0
                        });
                    }

                    // Sorted by ascending score, so the first entry has the lowest combined travel
                    // cost.
                    possibleMoveLocations.Sort(
                        delegate (ValidPointInfo a,
                                  ValidPointInfo b)
                        {
                            return a.Score.CompareTo(b.Score);
                        });

                    Vector2Int destination = possibleMoveLocations.First().Point;
                    // The destination is reserved before the next commander is handled.
                    currentlySelectedPoints.Add(destination);
                    var path = _adventureFacade.Level.PointsInPath(commander.TeamId, commanderStartPos, destination, PathfinderCacheType.None);
                    // If no valid path exists, a two-node path with zero costs moves the commander
                    // directly from its position to the destination.
                    if (path.GetIsValid() == false)
                    {
                        path = new List<PathNode>
                        {
                            new PathNode(commander.Position.ToInt2(), 0),
                            new PathNode(destination.ToInt2(), 0),
                        }.ToArray();
                    }
                    // The response is added directly, without going through a MoveCommanderCommand
                    // request and its validation.
                    Add(new MoveCommanderCommand.Response(commander.Id, 
                        path, false, true), ResponseProcessType.SpecialTiming);
                }
            }

            /// <summary>
            /// Pairs a candidate tile with its combined travel-cost score for sorting.
            /// </summary>
            public struct ValidPointInfo
            {
                public Vector2Int Point;
                public float Score;
            }
        }
    }
}
