/*
 * Marks the start of a troop ability: executing the Response sets the troop's HasActivatedAbility
 * flag, which TroopAbilityDeactivatedCommand clears again. Only the response side is defined here.
 */
using SongsOfConquest.Common;
using SongsOfConquest.Common.Battle;
using Fennelia.Networking;
using Fennelia.Utilities;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Battle
{
    public class TroopAbilityActivationBeginCommand : ICommandContainer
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
                // A missing position is stored as Constants.Battle.NoPosition because the field
                // itself is not nullable.
                Position = position ?? Constants.Battle.NoPosition;
            }
        }

        public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
        {
            [Inject] private ICommonBattleFacade _facade;

            protected override void Execute(Response response, ExecutorInfo info)
            {
                _facade.Troops.Get(response.BattleTroopId).HasActivatedAbility = true;
            }
        }
    }
}
