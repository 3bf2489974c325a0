/*
 * Ends a troop ability from the server side. A server-created Request is copied field by field
 * into a Response, including whether the ability was aborted. Executing the Response clears the
 * troop's HasActivatedAbility flag, undoing what TroopAbilityActivationBeginCommand set.
 */
using SongsOfConquest.Common;
using SongsOfConquest.Common.Battle;
using Fennelia.Networking;
using Fennelia.Utilities;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Battle
{
    public class TroopAbilityDeactivatedCommand : ICommandContainer
    {
        public class Request : ICommandRequest
        {
            public int BattleTroopId;
            public TroopAbilityType TroopAbility;
            public bool WasAborted;

            public Request(int battleTroopId, TroopAbilityType troopAbility, bool wasAborted)
            {
                BattleTroopId = battleTroopId;
                TroopAbility = troopAbility;
                WasAborted = wasAborted;
            }
        }

        public class RequestValidator : AbstractCommandRequestValidator<Request>
        {
            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
            {
                // Only server-created requests pass; client-sent ones are always rejected.
                return new ValidationResult(info.isServerCreatedRequest);
            }
        }

        public class ResponseBuilder : AbstractBattleCommandResponseBuilder<Request>
        {
            protected override void BuildResponse(Request request, int clientID)
            {
                AddBattleResponse(
                    new Response(request.BattleTroopId, request.TroopAbility, request.WasAborted));
            }
        }

        public class Response : ICommandResponse
        {
            public int BattleTroopId;
            public TroopAbilityType TroopAbility;
            public bool WasAborted;

            public Response(int battleTroopId, TroopAbilityType troopAbility, bool wasAborted)
            {
                BattleTroopId = battleTroopId;
                TroopAbility = troopAbility;
                WasAborted = wasAborted;
            }
        }

        public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
        {
            [Inject] private ICommonBattleFacade _facade;

            protected override void Execute(Response response, ExecutorInfo info)
            {
                // The flag is cleared whether or not WasAborted is set; the executor reads neither
                // that field nor TroopAbility.
                _facade.Troops.Get(response.BattleTroopId).HasActivatedAbility = false;
            }
        }
    }
}
