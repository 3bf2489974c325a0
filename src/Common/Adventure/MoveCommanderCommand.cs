/*
 * Moves a commander along a path on the adventure map. The validator requires that the commander
 * exists, the sender may act this turn, and the team's interaction state allows movement. It also
 * requires a destination that differs from the current tile, is valid, and is reachable with the
 * remaining moves. The builder recomputes the path and, for human teams, cuts it at the first
 * point where a trigger can fire. It then emits the move response and, if the path was cut, a
 * trigger request. The executor charges the cost, updates the position, explores along the path
 * and marks the commander as last used.
 */
using System;
using System.Linq;
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using Fennelia.Pathfinding;
using SongsOfConquest;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Server;
using UnityEngine;
using Zenject;


namespace SongsOfConquest.Common.Adventure
{
    public class MoveCommanderCommand : ICommandContainer
    {
        public class Request : IDebuggableCommandRequest
        {
            public int Id;
            public Vector2Int Destination;
            
            public Request(int id, Vector2Int destination)
            {
                Id = id;
                Destination = destination;
            }

            public string GetDebugInfo()
            {
                return $"Id: {Id}. Destination: {Destination}";
            }
        }

        public class RequestValidator : AbstractCommandRequestValidator<Request>
        {
            [Inject] private ICommonAdventureFacade _adventureFacade;

            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
            {
                // A missing commander fails first, since every later check reads its team and
                // position.
                ICommanderState commander = _adventureFacade.Commanders.Get(request.Id);
                if (commander == null)
                {
                    return Fail();
                }

                if (!info.isServerCreatedRequest && !_adventureFacade.Teams.IsClientAllowedToMakeTurn(clientID))
                {
                    return Fail();
                }
                
                Gamestate.Facade.TeamInteractionState teamInteractionState = _adventureFacade.Teams.GetTeamInteractionState(commander.TeamId);
                
                // Only FullyInteractive and SimTurnCannotBattle permit movement; any other
                // interaction state fails.
                if (teamInteractionState != Gamestate.Facade.TeamInteractionState.FullyInteractive && teamInteractionState != Gamestate.Facade.TeamInteractionState.SimTurnCannotBattle)
                {
                    return Fail();
                }
                
                if (_adventureFacade.Teams.IsNotInCurrentTurn(commander.TeamId) || commander.Position == request.Destination)
                {
                    return Fail();
                }
                
                if (!_adventureFacade.Level.IsValidMoveDestination(commander.TeamId, request.Destination))
                {
                    return Fail();
                }
                
                // Reach is measured from the current position, with MovesLeft as the budget.
                if (!_adventureFacade.Level.IsPointWithinReach(commander.TeamId, commander.Position, request.Destination, commander.MovesLeft))
                {
                    return Fail();
                }
                
                return Succeed();
            }
        }

        public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
        {
            [Inject] private ICommonAdventureFacade _adventureFacade;
            [Inject(Id = "adventure")] private ITriggerSystem _triggerSystem;

            protected override void Build(Request request, int clientID)
            {
                ICommanderState commander = _adventureFacade.Commanders.Get(request.Id);
                ITeamState team = _adventureFacade.Teams.Get(commander.TeamId);

                // The path is recomputed here from the commander's current position rather than
                // taken from the request, and no pathfinder cache is used.
                PathNode[] points = _adventureFacade.Level.PointsInPath(commander.TeamId, commander.Position, request.Destination, PathfinderCacheType.None);
                bool triggered = false;
                Vector2Int triggerPosition = Vector2Int.zero;

                // Only human teams have their path cut at triggers; for other teams the whole path
                // is used and triggered stays false.
                if (team.IsHumanPlayer())
                {
                    for (int i = 0; i < points.Length; i++)
                    {
                        triggerPosition = points[i].point.ToVector2Int();
                        triggered = _triggerSystem.CanTrigger(request.Id, triggerPosition);
                        
                        if (triggered)
                        {
                            // When the trigger is on the commander's own tile and the next node is
                            // a valid destination, the cut moves one node on, so the commander
                            // steps off that tile instead of the path ending where it stands.
                            // Example: with nodes [A,B,C], a commander on A and a trigger at A, i
                            // goes from 0 to 1 and the path becomes [A,B].
                            if (commander.Position == triggerPosition && i + 1 < points.Length && _adventureFacade.Level.IsValidMoveDestination(team.Id, points[i + 1].point.ToVector2Int()))
                            {
                                i++;
                            }

                            // Keeps nodes 0 to i. For example, a trigger found at i = 2 on a
                            // five-node path leaves three nodes, ending on the trigger point.
                            PathNode[] truncatedPoints = new PathNode[i + 1];
                            Array.Copy(points, truncatedPoints, truncatedPoints.Length);
                            points = truncatedPoints;

                            break;
                        }
                    }
                }

                // A path of one node or none produces no move response, but a trigger request may
                // still be added below.
                if (points.Length > 1)
                {
                    Add(new Response(request.Id, points, triggered), ResponseProcessType.Always);
                }
                
                if (triggered)
                {
                    // Passes the trigger point and the commander's position as read at build time,
                    // before the move response is executed.
                    Add(_triggerSystem.CreateTriggerRequest(request.Id, triggerPosition, commander.Position));
                }
            }
        }

        public class Response : ICommandResponse
        {
            public int Id;
            public PathNode[] Path;
            public bool WasStopped;
            public bool IsFree;

            public Response(int id, PathNode[] path, bool wasStopped, bool isFree = false)
            {
                Id = id;
                Path = path;
                WasStopped = wasStopped;
                IsFree = isFree;
            }
        }

        public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
        {
            [Inject] private ICommonAdventureFacade _adventureFacade;

            protected override void Execute(Response response, ExecutorInfo info)
            {
                ICommanderState commander = _adventureFacade.Commanders.Get(response.Id);

                // The last node is treated as the destination and its travelCost is what gets
                // charged, so Path must hold at least one node.
                PathNode destination = response.Path[^1];
                
                // A free move still updates the position and exploration, but leaves MovesTaken
                // unchanged.
                if (!response.IsFree)
                {
                    commander.MovesTaken += destination.travelCost;
                }
                
                _adventureFacade.Commanders.UpdatePosition(commander.Id, new Vector2Int(destination.point.x, destination.point.y));

                int teamId = commander.TeamId;
                // The view radius is cast to int, dropping any fraction. Every node on the path,
                // not just the destination, is explored with it.
                int explorationRadius = (int) commander.Stats.ViewRadius.GetValue();
                
                _adventureFacade.Level.ExplorePoints(teamId, response.Path.Select(
                    pn => pn.point.ToVector2Int()), explorationRadius);
                
                _adventureFacade.Commanders.SetAsLastUsed(commander.Id);
            }
        }
    }
}
