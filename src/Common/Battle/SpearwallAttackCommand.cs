/*
 * Resolves a spearwall strike: a server-created melee attack by one troop on another from the
 * attacker's current hex. The validator requires that the attacker can attack the defender in
 * melee, and that the damage type between their positions is Melee. The builder calculates damage
 * and tags it Spearwall. It reports the result as a PerformBattleTroopAttackCommand response and
 * queues CalculatedDamageBattleTroopCommand to apply that same result.
 */
using Fennelia.Networking;
using SongsOfConquest.Common.Battle.Facade;
using Zenject;

namespace SongsOfConquest.Common.Battle
{
    public class SpearwallAttackCommand : ICommandContainer
    {
        public class Request : ICommandRequest
        {
            public int AttackerTroopId;
            public int DefenderTroopId;

            public Request(int attackerTroopId, int defenderTroopId)
            {
                AttackerTroopId = attackerTroopId;
                DefenderTroopId = defenderTroopId;
            }
        }

        public class RequestValidator : AbstractCommandRequestValidator<Request>
        {
            [Inject] private ICommonBattleFacade _facade;

            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
            {
                if (!info.isServerCreatedRequest)
                {
                    return Fail();
                }

                IBattleTroopState attacker = _facade.Troops.Get(request.AttackerTroopId);
                IBattleTroopState defender = _facade.Troops.Get(request.DefenderTroopId);

                if (!attacker.GetCanAttackOtherTroopMelee(defender))
                {
                    return Fail();
                }

                // Being able to attack in melee isn't enough; the current hexes must also give
                // melee damage rather than another type.
                if (BattleCalculator.GetDamageType(attacker, attacker.Position, defender.Position, _facade.Level) !=
                    DamageType.Melee)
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
                
                IBattleTroopState attacker = _battleFacade.Troops.Get(request.AttackerTroopId);
                IBattleTroopState defender = _battleFacade.Troops.Get(request.DefenderTroopId);
                
                // Uses the attacker's current position, the same one checked during validation.
                DamageResult damageResult = _battleFacade.Troops.CalculateDamage(
                    attacker, attacker.Position, defender);
                // Set before the result is used, so the response and the damage request both carry
                // the Spearwall tag.
                damageResult.AttackTrigger = AttackTrigger.Spearwall;
                
                AddBattleResponse(new PerformBattleTroopAttackCommand.Response(request.AttackerTroopId,  damageResult));
                Add(new CalculatedDamageBattleTroopCommand.Request(damageResult, request.AttackerTroopId));
            }
        }
    }
}
