/*
 * Moves the troop whose turn it is across the battle grid and cuts the move short at the first
 * tile where a battle trigger can fire. The validator checks that the client belongs to the
 * current team, that the troop is the current one and can move, and that the destination is a new
 * tile within its remaining moves. The builder scans the path and trims it at a trigger. It then
 * adds the move response, a position bacteria update, the trigger request and an auto end turn
 * request, in that order. The executor applies only the final node of the path.
 */
using System;
using Fennelia.Networking;
using Fennelia.Pathfinding;
using SongsOfConquest.Common.Map;
using SongsOfConquest.Server;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Battle
{
    public class MoveBattleTroopCommand : ICommandContainer
    {
        public class Request : IDebuggableCommandRequest
        {
            public int Id;
            public Vector2Int Destination;
            /// <summary>
            /// Lets a follow-up move issued by the server skip the trigger check on the first node
            /// of the path.
            /// </summary>
            public bool IgnoreTriggersOnFirstStep;

            public Request(int id, Vector2Int destination, bool ignoreTriggersOnFirstStep = false)
            {
                Id = id;
                Destination = destination;
                IgnoreTriggersOnFirstStep = ignoreTriggersOnFirstStep;
            }

            public string GetDebugInfo()
            {
                return $"Id: {Id}. Destination: {Destination}.  IgnoreTriggersOnFirstStep: {IgnoreTriggersOnFirstStep}";
            }
        }

        public class RequestValidator : AbstractCommandRequestValidator<Request>
        {
            [Inject] private ICommonBattleFacade _battleFacade;

            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
            {
                var troop = _battleFacade.Troops.Current;

                // A client may only move for the team whose turn it is, and requests created by
                // the server skip this check.
                if (!info.isServerCreatedRequest && !_battleFacade.Teams.GetContainsClient(_battleFacade.Teams.Current.Id, clientID))
                {
                    return Fail(); 
                }

                // Only the troop whose turn it is can be moved, whatever id the request carries.
                if (request.Id != troop.Id)
                {
                    return Fail();
                }
                
                if (!troop.GetCanMoveInCurrentState())
                {
                    return Fail();
                }

                if (troop.Position == request.Destination)
                {
                    return Fail();
                }

                // Reach is measured against MovesLeft using the default path type, the same type
                // the builder uses to build the path.
                if (!_battleFacade.Level.IsPointWithinReach(troop, troop.Position, request.Destination, troop.MovesLeft, BattlePathType.Default))
                {
                    return Fail();
                }

                // Clients cannot set this flag; in the code shown, only TriggeredOnStartingPoint
                // sets it.
                if (request.IgnoreTriggersOnFirstStep && !info.isServerCreatedRequest)
                {
                    return Fail();
                }

                return Succeed();
            }
        }

        public class ResponseBuilder : AbstractBattleCommandResponseBuilder<Request>
        {
            [Inject] private ICommonBattleFacade _battleFacade;

            [Inject(Id = "battle")] ITriggerSystem _triggerSystem;

            protected override void BuildResponse(Request request, int clientID)
            {
                var troop = _battleFacade.Troops.Get(request.Id);

                // A path of one node counts as no movement further down.
                PathNode[] path = _battleFacade.Level.PointsInPath(troop, troop.Position, request.Destination, BattlePathType.Default, null);
                bool triggeredAtEndPoint = false;
                Vector2Int triggerPoint = Vector2Int.zero;
                
                // Nodes are scanned in order and the scan stops at the first node where a trigger
                // can fire. If no node fires, triggeredAtEndPoint ends false.
                for (int i = 0 ; i < path.Length ; i++)
                {
                    if (request.IgnoreTriggersOnFirstStep && i == 0)
                    {
                        continue;
                    }

                    triggerPoint = path[i].point.ToVector2Int();
                    triggeredAtEndPoint = _triggerSystem.CanTrigger(request.Id, triggerPoint);

                    if (triggeredAtEndPoint)
                    {
                        // If a trigger sits on the tile the troop stands on and path remains after
                        // it, the trigger fires first and the move is reissued instead of being
                        // made now.
                        if (troop.Position == triggerPoint && i + 1 < path.Length)
                        {
                            TriggeredOnStartingPoint(request, triggerPoint);
                            return;
                        }
                        
                        // Keeps nodes 0 through i so the troop stops on the trigger tile. For
                        // example, a trigger at i = 2 on a 5-node path keeps 3 nodes.
                        PathNode[] newPath = new PathNode[i + 1];
                        Array.Copy(path, newPath, newPath.Length);
                        path = newPath;
                        break;
                    }
                }

                // Movement is sent only for a path of more than one node, and the troop's
                // MovesLeft from before the move goes with it.
                if (path.Length > 1)
                {
                    AddBattleResponse(new Response(request.Id, path, troop.MovesLeft), true, true);

                    Add(new UpdateBattlePositionBacteriasCommand.Request(troop.Id));
                }

                if (triggeredAtEndPoint)
                {
                    Add(_triggerSystem.CreateTriggerRequest(request.Id, triggerPoint, troop.Position));
                }


                // Each build ends with an automatic end-turn request for the current troop,
                // including the early return through TriggeredOnStartingPoint.
                Add(new AutoEndBattleTurnCommand.Request(_battleFacade.Troops.Current.Id));
            }

            /// <summary>
            /// Fires the trigger on the start tile, then queues the same move again with
            /// IgnoreTriggersOnFirstStep set, so the rescan does not stop on that tile again.
            /// </summary>
            private void TriggeredOnStartingPoint(Request request, Vector2Int triggerPoint)
            {
                Add(_triggerSystem.CreateTriggerRequest(request.Id, triggerPoint, triggerPoint));
                Add(new Request(request.Id, request.Destination, true));

                Add(new AutoEndBattleTurnCommand.Request(_battleFacade.Troops.Current.Id));
            }
        }

        public class Response : ICommandResponse
        {
            public int Id;
            public int PreviousMovesLeft;
            public PathNode[] Path;

            public Response(int id, PathNode[] path, int previousMovesLeft)
            {
                PreviousMovesLeft = previousMovesLeft;
                Id = id;
                Path = path;
            }
        }

        public class CommandResponseExecutor : AbstractCommandResponseExecutor<Response>
        {
            [Inject] private ICommonBattleFacade _battleFacade;


            protected override void Execute(Response response, ExecutorInfo info)
            {
                // Only the last node is used: its floored travel cost is rounded and added to
                // MovesTaken, and its point becomes the troop's new position.
                var lastNodeInPath = response.Path[response.Path.Length - 1];

                var troop = _battleFacade.Troops.Get(response.Id);
                troop.MovesTaken += Mathf.RoundToInt(lastNodeInPath.flooredTravelCost);

                _battleFacade.Troops.UpdatePosition(troop.Id, lastNodeInPath.point.ToVector2Int());
            }
        }
    }
}
