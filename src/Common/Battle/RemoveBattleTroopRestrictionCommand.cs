/*
 * Takes a restriction off a battle troop. A server-created request is checked against the live
 * battle, the builder copies troop id and restriction into a Response, and the executor removes
 * that restriction from the troop's Restrictions collection.
 */
using System;
using System.Linq;
using Fennelia.Networking;
using SongsOfConquest.Common.Battle;
using Zenject;

namespace SongsOfConquest.Common.Battle
{
    public class RemoveBattleTroopRestrictionCommand : ICommandContainer
    {
        /// <summary>
        /// Failure code the validator returns when the troop id does not resolve to a troop; the
        /// other checks fail through a plain false result.
        /// </summary>
        public const int TroopNotFound = 10;

        public class Request : ICommandRequest
        {
            public int BattleTroopId;
            public BattleTroopRestriction Restriction;

            public Request(int battleTroopId, BattleTroopRestriction restriction)
            {
                BattleTroopId = battleTroopId;
                Restriction = restriction;
            }
        }

        public class RequestValidator : AbstractCommandRequestValidator<Request>
        {
            [Inject] private ICommonBattleFacade _battleFacade;

            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
            {
                IBattleTroopState state = _battleFacade.Troops.Get(request.BattleTroopId);
                // Checked first, so the Restrictions lookup below never runs on a null state.
                if (state == null)
                {
                    return Fail(TroopNotFound);
                }
                // Passes only for server-created requests while the battle is active and only when
                // the troop currently has the restriction, so removing an absent restriction is
                // rejected.
                return new ValidationResult(
                    info.isServerCreatedRequest && 
                    _battleFacade.IsBattleActive &&
                   state.Restrictions.Contains(request.Restriction));
            }
        }

        public class ResponseBuilder : AbstractBattleCommandResponseBuilder<Request>
        {
            protected override void BuildResponse(Request request, int clientID)
            {
                AddBattleResponse(
                    new Response(request.BattleTroopId, request.Restriction));
            }
        }

        public class Response : ICommandResponse
        {
            public int BattleTroopId;
            public BattleTroopRestriction Restriction;

            public Response(int battleTroopId, BattleTroopRestriction restriction)
            {
                BattleTroopId = battleTroopId;
                Restriction = restriction;
            }
        }

        public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
        {
            [Inject] private ICommonBattleFacade _battleFacade;

            protected override void Execute(Response response, ExecutorInfo info)
            {
                _battleFacade.Troops.Get(response.BattleTroopId).Restrictions.Remove(response.Restriction);
            }
        }
    }
}
