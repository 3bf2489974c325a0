/*
 * Announces that a troop ability has finished, carrying the troop, the ability and an optional
 * position that defaults to Constants.Battle.NoPosition. Executing it changes no state, so the
 * HasActivatedAbility flag set by TroopAbilityActivationBeginCommand stays set;
 * TroopAbilityDeactivatedCommand clears it.
 */
using SongsOfConquest.Common;
using SongsOfConquest.Common.Battle;
using Fennelia.Networking;
using Fennelia.Utilities;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Battle
{
    public class TroopAbilityActivationCompleteCommand : ICommandContainer
    {
        public class Response : ICommandResponse
        {
            public int BattleTroopId;
            public TroopAbilityType TroopAbility;
            public Vector2Int Position;

            public Response(int battleTroopId, TroopAbilityType troopAbility, Vector2Int? position = null)
            {
                BattleTroopId = battleTroopId;
                TroopAbility = troopAbility;
                Position = position ?? Constants.Battle.NoPosition;
            }
        }

        public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
        {
            protected override void Execute(Response response, ExecutorInfo info)
            {
            }
        }
    }
}
