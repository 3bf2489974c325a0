/*
 * Handles an attack of opportunity by one troop against another. The validator rejects a defender
 * that cannot be attacked, and otherwise builds its result from whether the server created the
 * request. The response builder computes melee damage and tags it with the Opportunity trigger. It
 * then adds the attack and attack-registration battle responses, queues a request that applies the
 * calculated damage, and queues an automatic end of the current troop's turn.
 */
using Fennelia.Networking;

namespace SongsOfConquest.Common.Battle
{
    public class AttackOfOpportunityCommand : ICommandContainer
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
            [Zenject.Inject]
            private ICommonBattleFacade _battleFacade;

            protected override ValidationResult Validate(Request request, int clientID, Fennelia.Networking.ValidationInfo info)
            {
                // Looks up only the defender; the attacker id is not checked here.
                IBattleTroopState defender = _battleFacade.Troops.Get(request.DefenderTroopId);

                if (!defender.GetCanBeAttacked())
                {
                    return Fail();
                }
                
                // Once the defender passes, the outcome depends only on
                // info.isServerCreatedRequest, not on any further check of the two troops.
                return new ValidationResult(info.isServerCreatedRequest);
            }
        }

        public class ResponseBuilder : AbstractBattleCommandResponseBuilder<Request>
        {
            [Zenject.Inject]
            private ICommonBattleFacade _battleFacade;

            protected override void BuildResponse(Request request, int clientID)
            {
                IBattleTroopState attacker = _battleFacade.Troops.Get(request.AttackerTroopId);
                IBattleTroopState defender = _battleFacade.Troops.Get(request.DefenderTroopId);
                
                DamageResult damageResult = _battleFacade.Troops.CalculateDamage(attacker, defender, DamageType.Melee);
                // The trigger is set before the damage result is handed to the responses and the
                // damage request, so each of them sees Opportunity rather than a normal attack.
                damageResult.AttackTrigger = AttackTrigger.Opportunity;
                
                AddBattleResponse(new PerformBattleTroopAttackCommand.Response(request.AttackerTroopId, damageResult));

                AddBattleResponse(new RegisterTroopAttackCommand.Response(request.AttackerTroopId, AttackTrigger.Opportunity));

                // Damage is applied through a separate request, queued after both battle responses
                // have been added.
                Add(new CalculatedDamageBattleTroopCommand.Request(damageResult, request.AttackerTroopId));
                
                
                // The turn to end is that of Troops.Current, the troop whose turn it is, which
                // need not be the attacker in an attack of opportunity.
                Add(new AutoEndBattleTurnCommand.Request(_battleFacade.Troops.Current.Id));
            }
        }
    }
}
