/*
 * Carries out one troop's attack on another, on the server's order only. The builder computes
 * damage from the attacker's current position and records the attack through a
 * RegisterTroopAttackCommand response. It sends the damage in this command's own response and adds
 * splash damage commands for nearby troops and map entities. Last, it queues the main damage for
 * application through CalculatedDamageBattleTroopCommand. This command's response executor changes
 * nothing.
 */
using Fennelia.Networking;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Battle;
using Zenject;

namespace SongsOfConquest.Common.Battle
{
    public class PerformBattleTroopAttackCommand : ICommandContainer
    {
        public class Request : ICommandRequest
        {
            public int AttackerTroopId;
            public int DefenderTroopId;
            public AttackTrigger AttackTrigger;

            public Request(int attackerTroopId, int defenderTroopId, AttackTrigger attackTrigger)
            {
                AttackerTroopId = attackerTroopId;
                DefenderTroopId = defenderTroopId;
                AttackTrigger = attackTrigger;
            }
        }

        public class RequestValidator : AbstractCommandRequestValidator<Request>
        {
            [Inject] private ICommonBattleFacade _battleFacade;

            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
            {
                // Clients cannot request attacks directly, and both troops must exist and be
                // alive.
                if (!info.isServerCreatedRequest)
                {
                    return Fail();
                }
                
                var attacker = _battleFacade.Troops.Get(request.AttackerTroopId);

                if (attacker == null || !attacker.GetIsAlive())
                {
                    return Fail();
                }

                var defender = _battleFacade.Troops.Get(request.DefenderTroopId);

                if (defender == null || !defender.GetIsAlive())
                {
                    return Fail(); 
                }
                
                return Succeed();
            }
        }
        
        public class ResponseBuilder : AbstractBattleCommandResponseBuilder<Request>
        {
            [Inject] private ICommonBattleFacade _battleFacade;
            
            protected override void BuildResponse(Request request, int clientID)
            {
                var attacker = _battleFacade.Troops.Get(request.AttackerTroopId);
                var defender = _battleFacade.Troops.Get(request.DefenderTroopId);
                // Damage uses the attacker's present Position, and the request's attack trigger is
                // stamped onto the result.
                var damageResult = _battleFacade.Troops.CalculateDamage(attacker, attacker.Position, defender);
                damageResult.AttackTrigger = request.AttackTrigger;

                // The registration response is added first and the damage response second, both as
                // battle responses with the same two flags.
                AddBattleResponse(new RegisterTroopAttackCommand.Response(request.AttackerTroopId, request.AttackTrigger), true, true);

                AddBattleResponse(new PerformBattleTroopAttackCommand.Response(request.AttackerTroopId, damageResult), true, true);
                
                // Splash targets are found around the defender's position using the damage type of
                // the main hit.
                BattleAttackUtilities.GetSplashTargets(_battleFacade, attacker, defender.Position, damageResult.Type, out var splashTargetTroops, out var splashTargetMapEntities);

                foreach (var splashTargetTroop in splashTargetTroops)
                {
                    // Every splash troop gets a command, but a map entity gets one only when
                    // TryCreateSplashDamage succeeds.
                    Add(BattleAttackUtilities.CreateSplashDamage(attacker, splashTargetTroop, damageResult.Type, _battleFacade));
                }

                foreach (var splashTargetMapEntity in splashTargetMapEntities)
                {
                    if (BattleAttackUtilities.TryCreateSplashDamage(attacker, splashTargetMapEntity, damageResult.Type, _battleFacade, out var command))
                    {
                        Add(command);
                    }
                }
                                
                // The main damage request comes after all splash commands and carries the
                // attacker's id as its source.
                Add(new CalculatedDamageBattleTroopCommand.Request(damageResult, request.AttackerTroopId));
            }
        }
        
        public class Response : ICommandResponse
        {
            public int AttackerTroopId;
            public DamageResult Damage;

            public Response(int attackerTroopId, DamageResult damage)
            {
                AttackerTroopId = attackerTroopId;
                Damage = damage;
            }
        }

        public class ResponseExecutor : AbstractCommandResponseExecutor<Response> {
            /// <summary>
            /// Empty, so the damage in the response is not applied here.
            /// </summary>
            protected override void Execute(Response response, ExecutorInfo info) { }
        }
    }
}
