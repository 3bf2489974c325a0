/*
 * Kills a given number of whole creatures in a battle troop by turning that count into damage. The
 * builder sets the damage to KillCount times max health and builds a damage result from the
 * troop's current health, max health and size. It then forwards the result as a
 * CalculatedDamageBattleTroopCommand request and adds no response of its own.
 */
using Fennelia.Networking;
using Zenject;

namespace SongsOfConquest.Common.Battle
{
    public class KillBattleTroopCommand : ICommandContainer
    {
        public class Request : ICommandRequest
        {
            public int TroopId;
            public int KillCount;
            public DamageType DamageType;

            public Request(int troopId, int killCount, DamageType damageType)
            {
                TroopId = troopId;
                KillCount = killCount;
                DamageType = damageType;
            }
        }
        
        public class RequestValidator : AbstractCommandRequestValidator<Request>
        {
            [Inject] private ICommonBattleFacade _battleFacade;

            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
            {
                // The request must come from the server, and the troop id must resolve to a troop
                // in the battle.
                return new ValidationResult(info.isServerCreatedRequest && _battleFacade.Troops.Get(request.TroopId) != null);
            }
        }

        public class ResponseBuilder : AbstractBattleCommandResponseBuilder<Request>
        {
            [Inject] private ICommonBattleFacade _battleFacade;

            protected override void BuildResponse(Request request, int clientID)
            {
                var troop = _battleFacade.Troops.Get(request.TroopId);

                // With a max health of 10 and a KillCount of 3, 30 damage goes to the calculator
                // along with the troop's current health and size.
                var damageResult = BattleCalculator.GenerateDamageResult(troop.CurrentHealth, troop.Stats.MaxHealth.GetValue(), troop.Stats.Size, request.KillCount * troop.Stats.MaxHealth.GetValue());

                damageResult.StateId = request.TroopId;
                damageResult.Type = request.DamageType;
                
                // Passes -1 in the place where the attack command passes the attacking troop's id.
                Add(new CalculatedDamageBattleTroopCommand.Request(damageResult, -1));
            }
        }
    }
}
