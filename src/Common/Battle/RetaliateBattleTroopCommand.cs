/*
 * Lets a troop strike back at another troop. The validator accepts only server-created requests
 * and checks the attacker's ability to retaliate and whether the defender can be struck. On
 * success the builder emits no response of its own and instead chains a
 * PerformBattleTroopAttackCommand request tagged with the Retaliation trigger.
 */
using System.Linq;
using Fennelia.Networking;
using Fennelia.Utilities;
using SongsOfConquest.Common.Battle;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Battle
{
    public class RetaliateBattleTroopCommand : ICommandContainer
    {
        public class Request : ICommandRequest
        {
            public int AttackerTroopId;
            public int DefenderTroopId;
            public bool AllowFriendlyFire;

            /// <summary>
            /// AllowFriendlyFire defaults to false, so a retaliation against a teammate needs the
            /// caller to opt in.
            /// </summary>
            public Request(int attackerTroopId, int defenderTroopId, bool allowFriendlyFire = false)
            {
                AttackerTroopId = attackerTroopId;
                DefenderTroopId = defenderTroopId;
                AllowFriendlyFire = allowFriendlyFire;
            }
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

                var attackerTroopState = _battleFacade.Troops.Get(request.AttackerTroopId);
                if (!attackerTroopState.GetCanRetaliate())
                {
                    return Fail();
                }

                var defenderTroopState = _battleFacade.Troops.Get(request.DefenderTroopId);
                // Rejects a missing or dead defender, a same-team defender while friendly fire is
                // off, a defender with CantBeRetaliatedOn, or any damage type other than melee
                // between the two current positions. The friendly-fire clause groups as
                // (!AllowFriendlyFire && same team) because && binds tighter than ||.
                if (defenderTroopState == null ||
                    !defenderTroopState.GetIsAlive() ||
                    !request.AllowFriendlyFire && defenderTroopState.TeamId == attackerTroopState.TeamId ||
                    defenderTroopState.Restrictions.Contains(BattleTroopRestriction.CantBeRetaliatedOn) ||
                    BattleCalculator.GetDamageType(attackerTroopState, attackerTroopState.Position,
                            defenderTroopState.Position, _battleFacade.Level) !=
                    DamageType.Melee)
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
                // RegisterTroopAttackCommand's executor counts a Retaliation trigger under
                // RetaliationsMade, not AttacksMade.
                Add(new PerformBattleTroopAttackCommand.Request(request.AttackerTroopId, request.DefenderTroopId,
                    AttackTrigger.Retaliation));
            }
        }
    }
}
