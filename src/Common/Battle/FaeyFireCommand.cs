/*
 * Fires a volley of ranged projectiles at random troops the attacker can attack: four if it hasn't
 * moved, two if it has. Each projectile deals ranged damage scaled by 0.4. The builder computes
 * every projectile's damage first, sends them together in one Response, then queues one
 * DamageBattleTroopCommand request per projectile. The executor changes no state.
 */
using System.Collections.Generic;
using System.Linq;
using Fennelia.Networking;
using SongsOfConquest.Common.Battle;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Battle
{
    public class FaeyFireCommand : ICommandContainer
    {
        public const int NumberOfProjectiles_NotMoved = 4;
        public const int NumberOfProjectiles_HasMoved = 2;
        public const float DamageMultiplier = 0.4f;

        public class Request : ICommandRequest
        {
            public int AttackerId;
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

                IBattleTroopState attacker = _battleFacade.Troops.Get(request.AttackerId);

                if (attacker == null)
                {
                    return Fail();
                }

                // Uses the same GetCanAttackOtherTroopAtAll filter that the builder uses to pick
                // targets.
                if (!_battleFacade.Troops.All.Any(t =>
                        attacker.GetCanAttackOtherTroopAtAll(t)))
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
                IBattleTroopState attacker = _battleFacade.Troops.Get(request.AttackerId);
                int numberOfProjectiles = attacker.GetDidMove()
                    ? NumberOfProjectiles_HasMoved
                    : NumberOfProjectiles_NotMoved;

                var results = new List<DamageResult>(numberOfProjectiles);
                var victims = new List<IBattleTroopState>(numberOfProjectiles);
                List<IBattleTroopState> possibleVictims = _battleFacade.Troops.All
                    .Where(t => attacker.GetCanAttackOtherTroopAtAll(t)).ToList();

                // Victims are drawn from a list that never changes, so one troop can take several
                // projectiles. All damage is calculated before any is applied, so later
                // projectiles don't see earlier hits.
                for (var i = 0; i < numberOfProjectiles; i++)
                {
                    IBattleTroopState victim = possibleVictims.Random();

                    DamageResult result = _battleFacade.Troops.CalculateDamage(attacker, victim, DamageType.Ranged,
                        extraMultiplier: DamageMultiplier);

                    victims.Add(victim);
                    results.Add(result);
                }

                AddBattleResponse(
                    new Response
                    {
                        AttackerId = request.AttackerId,
                        DamageResults = results
                    });

                // victims[i] and results[i] belong to the same projectile, so the damage requests
                // follow the order of the response's results.
                for (var i = 0; i < numberOfProjectiles; i++)
                {
                    DamageResult result = results[i];

                    Add(new DamageBattleTroopCommand.Request(
                        victims[i].Id,
                        result.Damage,
                        result.Type,
                        attacker.Id));
                }
            }
        }

        public class Response : ICommandResponse
        {
            public int AttackerId;
            public List<DamageResult> DamageResults;
        }

        public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
        {
            /// <summary>
            /// Nothing is applied here; damage reaches the troops through the
            /// DamageBattleTroopCommand requests queued by the builder.
            /// </summary>
            protected override void Execute(Response response, ExecutorInfo info)
            {
            }
        }
    }
}
