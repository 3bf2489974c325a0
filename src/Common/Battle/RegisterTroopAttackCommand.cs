/*
 * Counts a troop's attacks by kind when a Response naming the attacker and the trigger is
 * executed. Only the response side is defined, so the response is created by other commands, and
 * the counters it raises are the ones RefreshBattleTroopCommand sets back to zero.
 */
using Fennelia.Networking;
using SongsOfConquest.Common.Battle;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Battle
{
    public class RegisterTroopAttackCommand : ICommandContainer
    {
        public class Response : ICommandResponse
        {
            public int AttackerTroopId;
            public AttackTrigger AttackTrigger;

            public Response(int attackerTroopId, AttackTrigger attackTrigger)
            {
                AttackerTroopId = attackerTroopId;
                AttackTrigger = attackTrigger;
            }
        }

        public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
        {
            [Inject] private ICommonBattleFacade _battleFacade;

            protected override void Execute(Response response, ExecutorInfo info)
            {
                var battleTroopState = _battleFacade.Troops.Get(response.AttackerTroopId);
                // Opportunity and Retaliation each have their own counter, BlindFury attacks are
                // not counted at all, and every other trigger counts as a regular attack.
                switch (response.AttackTrigger)
                {
                    case AttackTrigger.Opportunity:
                        battleTroopState.AttacksOfOpportunityMade += 1;
                        break;
                    case AttackTrigger.Retaliation:
                        battleTroopState.RetaliationsMade += 1;
                        break;
                    case AttackTrigger.BlindFury:
                        // do not increment
                        break;
                    default:
                        battleTroopState.AttacksMade += 1;
                        break;
                }
            }
        }
    }
}
