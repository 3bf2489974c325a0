/*
 * Pushes a battle troop in a straight line along x, up to a given number of tiles. The builder
 * walks tile by tile until a tile is not walkable or the elevation step cannot be crossed. It then
 * splits the path into segments that end where a trigger can fire and sends one response for each
 * segment. The executor moves a living troop to the last tile of each segment.
 */
using System.Collections.Generic;
using System.Linq;
using Fennelia.Networking;
using SongsOfConquest.Common.Map;
using SongsOfConquest.Server;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Battle
{
    public class PushBattleTroopCommand : ICommandContainer
    {
        public class Request : ICommandRequest
        {
            public int TargetTroopId;
            public int TilesToPush;

            public Request(int targetTroopId, int tilesToPush)
            {
                TargetTroopId = targetTroopId;
                TilesToPush = tilesToPush;
            }
        }

        public class RequestValidator : AbstractCommandRequestValidator<Request>
        {
            [Inject] private ICommonBattleFacade _battleFacade;

            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
            {
                // The request must come from the server, and the target troop must exist.
                return new ValidationResult(info.isServerCreatedRequest && _battleFacade.Troops.Get(request.TargetTroopId) != null);
            }
        }

        public class ResponseBuilder : AbstractBattleCommandResponseBuilder<Request>
        {
            [Inject] private ICommonBattleFacade _battleFacade;

            [Inject(Id = "battle")] ITriggerSystem _triggerSystem;

            protected override void BuildResponse(Request request, int clientID)
            {
                var troopState = _battleFacade.Troops.Get(request.TargetTroopId);
                var path = CreatePath(troopState, request.TilesToPush);

                var brokenPath = new List<Vector2Int>();
                var isFirstPart = true;

                // Each pass sends one segment and removes its tiles except the last, which becomes
                // the start of the next segment. The loop ends when one tile is left. For example,
                // with a path A B C D and a trigger at C, the first segment is A B C and the
                // second is C D, because C fires at index 0 of the second pass.
                while (path.Count > 1)
                {
                    brokenPath.Clear();
                    for (var i = 0; i < path.Count; i++)
                    {
                        var currentPosition = path[i];
                        brokenPath.Add(currentPosition);

                        if (!_triggerSystem.CanTrigger(troopState.Id, currentPosition))
                        {
                            continue;
                        }

                        // A trigger on a segment's first tile fires at once and the walk goes on,
                        // while a trigger on any later tile ends the segment there.
                        if (i == 0)
                        {
                            Add(_triggerSystem.CreateTriggerRequest(troopState.Id, currentPosition, currentPosition));
                        }
                        else
                        {
                            break;
                        }
                    }

                    // IsFirstPart is true only for the first segment sent.
                    AddBattleResponse(new Response(troopState.Id, brokenPath.ToArray(),  isFirstPart), true, true);
                    
                    isFirstPart = false;

                    path.RemoveRange(0, brokenPath.Count - 1);
                }

                // Only the final tile is left here. If at least one segment was sent and a trigger
                // can fire on that tile, a trigger request is added with the last segment's start
                // as origin. A push that moved zero tiles sends no response and no trigger.
                if (!isFirstPart && _triggerSystem.CanTrigger(troopState.Id, path[0]))
                {
                    Add(_triggerSystem.CreateTriggerRequest(troopState.Id, path[0], brokenPath[0]));
                }

                Add(new UpdateBattlePositionBacteriasCommand.Request(request.TargetTroopId));
            }

            private List<Vector2Int> CreatePath(IBattleTroopState troop, int maxTilesToPush)
            {
                var path = new List<Vector2Int>();

                // Troops of the attacking team move toward lower x, and all other troops move
                // toward higher x.
                var isAttackingTeam = troop.TeamId == _battleFacade.Teams.AttackingTeam.Id;
                var direction = new Vector2Int(isAttackingTeam ? -1 : 1, 0);

                var currentPoint = troop.Position;
                path.Add(currentPoint);

                // The start tile is always included, so a push that is blocked straight away
                // yields a one-tile path.
                for (; maxTilesToPush > 0; maxTilesToPush--)
                {
                    var nextPoint = currentPoint + direction;

                    if (!_battleFacade.Level.IsWalkable(troop.TeamId, nextPoint) || !_battleFacade.Level.IsTraversableElevation(currentPoint, nextPoint))
                    {
                        break;
                    }
                    
                    path.Add(nextPoint);
                    currentPoint = nextPoint;
                }

                return path;
            }
        }

        public class Response : ICommandResponse
        {
            public int TroopId;
            public Vector2Int[] Path;
            public bool IsFirstPart;

            public Response(int troopId, Vector2Int[] path, bool isFirstPart)
            {
                TroopId = troopId;
                Path = path;
                IsFirstPart = isFirstPart;
            }
        }

        public class CommandResponseExecutor : AbstractCommandResponseExecutor<Response>
        {
            [Inject] private ICommonBattleFacade _battleFacade;

            protected override void Execute(Response response, ExecutorInfo info)
            {
                var battleTroop = _battleFacade.Troops.Get(response.TroopId);
                // A troop that is not alive when a segment executes stays where it is.
                if (!battleTroop.GetIsAlive())
                {
                    return;
                }
                var position = response.Path.Last();
                _battleFacade.Troops.UpdatePosition(response.TroopId, position);
            }
        }
    }
}
