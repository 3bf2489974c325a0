/*
 * Moves a troop in a straight line along its row until the next hex is blocked, splitting the move
 * into segments at battle trigger points. ResponseBuilder builds the line with CreatePath, sends
 * one Response per segment together with the trigger requests met on the way, and then queues a
 * bacteria position update. CommandResponseExecutor places the troop at the end of each segment.
 */
using System.Collections.Generic;
using System.Linq;
using Fennelia.Networking;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Battle.Facade;
using SongsOfConquest.Server;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Battle
{
    public class BullRushCommand : ICommandContainer
    {
        /// <summary>
        /// Attackers charge toward +x and defenders toward -x, with y unchanged; an attacker at
        /// (3,2) steps to (4,2).
        /// </summary>
        public static Vector2Int GetDirection(bool isAttacker)
        {
            return new Vector2Int(isAttacker ? 1 : -1, 0);
        }
        
        public class Request : ICommandRequest
        {
            public int TroopId;
        }

        public class RequestValidator : AbstractCommandRequestValidator<Request>
        {
            [Inject] private ICommonBattleFacade _battleFacade;

            /// <summary>
            /// Accepts only requests the server created itself, for a troop that exists and is
            /// alive.
            /// </summary>
            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
            {
                if (!info.isServerCreatedRequest)
                {
                    return Fail();
                }

                var troop = _battleFacade.Troops.Get(request.TroopId);

                if (troop == null)
                {
                    return Fail();
                }

                if (!troop.GetIsAlive())
                {
                    return Fail();
                }

                return Succeed();
            }
        }


        public class ResponseBuilder : AbstractBattleCommandResponseBuilder<Request>
        {
            [Inject] private ICommonBattleFacade _battleFacade;
            [Inject(Id = "battle")] private ITriggerSystem _triggerSystem;

            protected override void BuildResponse(Request request, int clientID)
            {
                IBattleTroopState actor = _battleFacade.Troops.Get(request.TroopId);
                
                // The path always starts with the troop's own hex. If the first step is blocked it
                // has one point, the while loop never runs and only the bacteria update is queued.
                List<Vector2Int> path = CreatePath(actor);

                var chunk = new List<Vector2Int>();
                
                // Each pass cuts the path at the first trigger after its start. For example, path
                // A,B,C,D with a trigger on C gives chunk A,B,C and leaves C,D. The next pass
                // fires C's trigger and sends C,D.
                while (path.Count > 1)
                {
                    chunk.Clear();
                    
                    for (var i = 0; i < path.Count; i++)
                    {
                        Vector2Int point = path[i];
                        
                        chunk.Add(point);
                        
                        if (_triggerSystem.CanTrigger(actor.Id, point))
                        {
                            // A trigger on the chunk's first point is fired instead of ending the
                            // chunk. Otherwise a pass starting on a trigger would end with one
                            // point, RemoveRange would remove nothing, and the loop would never
                            // advance.
                            if (i != 0)
                            {
                                break;
                            }

                            Add(_triggerSystem.CreateTriggerRequest(actor.Id, point, point));
                        }
                    }
                    
                    // ToArray copies the points, because chunk is cleared and reused on the next
                    // pass.
                    AddBattleResponse(new Response(actor.Id, chunk.ToArray()));
                    // Keeps the chunk's last point as the new path start, so consecutive segments
                    // share their joining hex.
                    path.RemoveRange(0, chunk.Count - 1);
                }

                // A charge that stops on a trigger leaves no further chunk to fire it, so it fires here.
                if (chunk.Count > 1 && _triggerSystem.CanTrigger(actor.Id, path[0]))
                {
                    Add(_triggerSystem.CreateTriggerRequest(actor.Id, path[0], chunk[0]));
                }

                Add(new UpdateBattlePositionBacteriasCommand.Request(request.TroopId));
            }

            /// <summary>
            /// Steps one hex at a time in the team's direction. It stops before the first hex that
            /// is not walkable for the troop's team, or whose elevation can't be reached from the
            /// current hex.
            /// </summary>
            private List<Vector2Int> CreatePath(IBattleTroopState troop)
            {
                var path = new List<Vector2Int>();
                
                Vector2Int direction = GetDirection(troop.TeamId == _battleFacade.Teams.AttackingTeam.Id);
                Vector2Int currentPoint = troop.Position;
                
                path.Add(currentPoint);

                while (true)
                {
                    var next = currentPoint + direction;

                    if (!_battleFacade.Level.IsWalkable(troop.TeamId, next))
                    {
                        break;
                    }
                    
                    if (!_battleFacade.Level.IsTraversableElevation(currentPoint, next))
                    {
                        break;
                    }

                    path.Add(next);
                    currentPoint = next;
                }

                return path;
            }
        }

        public class Response : ICommandResponse
        {
            public int TroopId;
            public Vector2Int[] Path;

            public Response(int troopId, Vector2Int[] path)
            {
                TroopId = troopId;
                Path = path;
            }
        }

        public class CommandResponseExecutor : AbstractCommandResponseExecutor<Response>
        {
            [Inject] private ICommonBattleFacade _battleFacade;

            protected override void Execute(Response response, ExecutorInfo info)
            {
                Vector2Int destination = response.Path.Last();
                // Each segment response sets the troop to its chunk's last point.
                _battleFacade.Troops.UpdatePosition(response.TroopId, destination);
            }
        }
    }
}
