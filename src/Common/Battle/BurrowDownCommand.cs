/*
 * Starts a burrow. The server-created request names a troop and the hex it will surface at, which
 * must be walkable for its team and reachable from its position by a valid path. The builder sends
 * a Response and queues three restrictions. The executor records the target on the troop without
 * moving it, and BurrowUpCommand later reads that stored target to surface.
 */
using Fennelia.Networking;
using SongsOfConquest.Common.Battle.Facade;
using Fennelia.Pathfinding;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Battle
{
    public class BurrowDownCommand : ICommandContainer
    {
        public class Request : ICommandRequest
        {
            public int TroopId;
            public Vector2Int TargetPosition;
        }

        public class RequestValidator : AbstractCommandRequestValidator<Request>
        {
            [Inject] private ICommonBattleFacade _battleFacade;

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

                if (!_battleFacade.Level.IsWalkable(troop.TeamId, request.TargetPosition))
                {
                    return Fail();
                }

                // Checks the whole route from the current position to the target, not only the
                // target hex.
                if (!_battleFacade.Level.PointsInPath(troop, troop.Position, request.TargetPosition).GetIsValid())
                {
                    return Fail();
                }

                return Succeed();
            }
        }

        public class ResponseBuilder : AbstractBattleCommandResponseBuilder<Request>
        {
            protected override void BuildResponse(Request request, int clientID)
            {
                AddBattleResponse(
                    new Response
                    {
                        TroopId = request.TroopId,
                        TargetPosition = request.TargetPosition,
                    });
                
                // Queued after the response, these make the buried troop invulnerable, immune to
                // magic and free of zone of control until BurrowUpCommand removes them.
                Add(new AddBattleTroopRestrictionCommand.Request(request.TroopId, BattleTroopRestriction.Invulnerable));
                Add(new AddBattleTroopRestrictionCommand.Request(request.TroopId, BattleTroopRestriction.MagicImmunity));
                Add(new AddBattleTroopRestrictionCommand.Request(request.TroopId, BattleTroopRestriction.IgnoresZoneOfControl));
            }
        }

        public class Response : ICommandResponse
        {
            public int TroopId;
            public Vector2Int TargetPosition;
        }

        public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
        {
            [Inject] private ICommonBattleFacade _battleFacade;
            
            protected override void Execute(Response response, ExecutorInfo info)
            {
                IBattleTroopState troop = _battleFacade.Troops.Get(response.TroopId);
                    
                // Position is left unchanged here; only the target is recorded. Attacks of
                // opportunity are switched off while the troop is buried.
                troop.BurrowTarget = response.TargetPosition;
                troop.Stats.CanPerformAttacksOfOpportunity = false;
            }
        }
        
    }
}
