/*
 * Applies an already computed DamageResult and handles the troop's death. The validator accepts
 * only server-created requests for a living troop in an active battle. The response builder sends
 * a DamageBattleTroopCommand.Response carrying the result. When the troop's size drops to zero or
 * below, it queues a game-over check plus either an automatic turn end or a queue purge.
 */
using Fennelia.Networking;
using SongsOfConquest.Common.Battle.States;
using Zenject;

namespace SongsOfConquest.Common.Battle
{
    public class CalculatedDamageBattleTroopCommand : ICommandContainer
    {
        public class Request : ICommandRequest
        {
            public DamageResult Damage;
            public int AttackingTroopId;
            public bool IsSplashDamage;
            public BacteriaTypes? BacteriaType;

            public Request(DamageResult damage, int attackingTroopId = -1, bool isSplashDamage = false, BacteriaTypes? bacteriaType = null)
            {
                Damage = damage;
                AttackingTroopId = attackingTroopId;
                IsSplashDamage = isSplashDamage;
                BacteriaType = bacteriaType;
            }
        }

        public class RequestValidator : AbstractCommandRequestValidator<Request>
        {
            [Inject]
            ICommonBattleFacade _battleFacade;

            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
            {
                IBattleTroopState state = _battleFacade.Troops.Get(request.Damage.StateId);

                return new ValidationResult(
                    info.isServerCreatedRequest && 
                    state != null && 
                    state.GetIsAlive() && 
                    _battleFacade.IsBattleActive
                    );
            }
        }

        public class ResponseBuilder : AbstractBattleCommandResponseBuilder<Request>
        {
            [Inject]
            ICommonBattleFacade _battleFacade;

            protected override void BuildResponse(Request request, int clientID)
            {
                var troop = _battleFacade.Troops.Get(request.Damage.StateId);

                // A null BacteriaType becomes -1 in the response, which
                // DamageBattleTroopCommand.Response.TryGetBacteriaType reads back as no bacteria.
                AddBattleResponse(new DamageBattleTroopCommand.Response(request.Damage, request.AttackingTroopId, request.IsSplashDamage, request.BacteriaType.HasValue ? (int)request.BacteriaType.Value : -1), true, true);

                //troop is dead
                if (request.Damage.SizeAfter <= 0)
                {
                    // Queued on every death, ahead of the turn end or purge.
                    Add(new BattleGameOverCommand.Request());

                    //active troop died, end turn
                    if (_battleFacade.Troops.Current.Id == troop.Id)
                    {
                        Add(new AutoEndBattleTurnCommand.Request(_battleFacade.Troops.Current.Id));
                    }
                    //make sure to purge troop
                    else
                    {
                        Add(new PurgeDeadTroopsFromBattleQueueCommand.Request());
                    }
                }
            }
        }
    }
}
