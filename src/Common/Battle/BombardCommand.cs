/*
 * Area bombardment by a ranged troop, issued only by the server. The validator requires a
 * server-created request from an existing troop that can attack at range, aimed at a point inside
 * the map. The builder hits every point within radius 2 of the target with half-strength ranged
 * damage, preferring a troop on a tile over a map entity there. It queues the damage requests and
 * then adds a response carrying the attacker and target. The response executor does nothing.
 */
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Battle;
using Fennelia.Networking;
using Unity.Mathematics;
using UnityEngine;
using DamageBattleMapEntityCommand = SongsOfConquest.Common.Entities.Battle.DamageBattleMapEntityCommand;

namespace SongsOfConquest.Common.Battle
{
    public class BombardCommand : ICommandContainer
    {
        /// <summary>
        /// Passed as extraMultiplier to each damage calculation, scaling every hit by one half.
        /// </summary>
        public const float DamageMultiplier = 0.5f;
        /// <summary>
        /// Radius of the circle of tiles around the target point that the bombardment hits.
        /// </summary>
        public const int DamageRadius = 2;
        
        public class Request : ICommandRequest
        {
            public int AttackerId;
            public Vector2Int TargetPosition;
        }

        public class RequestValidator : AbstractCommandRequestValidator<Request>
        {
            [Zenject.Inject]
            private ICommonBattleFacade _battleFacade;

            protected override ValidationResult Validate(Request request, int clientID, Fennelia.Networking.ValidationInfo info)
            {
                // Clients cannot issue a bombardment directly.
                if (!info.isServerCreatedRequest)
                {
                    return Fail();
                }
                
                IBattleTroopState attacker = _battleFacade.Troops.Get(request.AttackerId);
                if (attacker == null)
                {
                    return Fail();
                }

                if (!attacker.GetCanAttackRanged())
                {
                    return Fail();
                }

                if (_battleFacade.Level.IsPointWithinMap(request.TargetPosition) == false)
                {
                    return Fail();
                }
                
                return Succeed();
            }
        }
        
        public class ResponseBuilder : AbstractBattleCommandResponseBuilder<Request>
        {
            [Zenject.Inject]
            private ICommonBattleFacade _battleFacade;

            protected override void BuildResponse(Request request, int clientID)
            {
                // Validation has already confirmed that this troop exists.
                IBattleTroopState attacker = _battleFacade.Troops.Get(request.AttackerId);

                // Each tile is handled on its own; all damage requests are queued before the
                // response is added.
                foreach (int2 tile in _battleFacade.Level.PointsInCircle(request.TargetPosition, DamageRadius))
                {
                    BombardPosition(attacker, tile.ToVector2Int());
                }
                
                AddBattleResponse(new Response()
                {
                    AttackerId = request.AttackerId,
                    TargetPosition =  request.TargetPosition
                });
            }

            private void BombardPosition(IBattleTroopState attacker, Vector2Int position)
            {
                // The troop lookup is made with the current team's id.
                IBattleTroopState defender = _battleFacade.Troops.GetAtPoint(_battleFacade.Teams.Current.Id, position);

                // When a troop on the tile cannot be attacked, the tile falls through to the map
                // entity check.
                if (defender != null && defender.GetCanBeAttacked())
                {
                    // The calculation is told the target is within range and the shot is not
                    // blocked, so distance and line of sight don't change bombardment damage.
                    DamageResult damageResult = _battleFacade.Troops.CalculateDamage(attacker, defender, DamageType.Ranged,
                        forceIsWithinRange: true,
                        forceShotBlocked: false,
                        extraMultiplier: DamageMultiplier);

                    
                    Add(new DamageBattleTroopCommand.Request(defender.Id,
                        damageResult.Damage,
                        DamageType.Ranged, attackingTroopId: attacker.Id));
                    
                    // A tile whose troop is hit never also damages a map entity there.
                    return;
                }

                // The entity lookup is made with the current team's id.
                IMapEntity mapEntity = _battleFacade.MapEntities.GetAt(_battleFacade.Teams.Current.Id, position);
                
                if (mapEntity != null)
                {
                    DamageResult damageResult = _battleFacade.Troops.CalculateDamage(attacker, mapEntity, DamageType.Ranged,
                        forceIsWithinRange: true,
                        forceShotBlocked: false,
                        extraMultiplier: DamageMultiplier);
                    
                    Add(new DamageBattleMapEntityCommand.Request(mapEntity.Id, damageResult.Damage, attacker.Id, 
                        DamageType.Ranged));
                }
            }
        }

        public class Response : ICommandResponse
        {
            public int AttackerId;
            public Vector2Int TargetPosition;
        }
        
        public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
        {
            /// <summary>
            /// The response carries nothing for the executor to act on; its effects come from the
            /// damage requests queued by the builder.
            /// </summary>
            protected override void Execute(Response response, ExecutorInfo info)
            {
            }
        }
    }
}
