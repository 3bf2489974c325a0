/*
 * Server-only battle command that attaches a BattleTroopRestriction to one battle troop.
 * RequestValidator admits the request, and ResponseBuilder copies its troop id and restriction
 * into a Response sent through AddBattleResponse. ResponseExecutor then adds the restriction to
 * that troop's Restrictions through the injected ICommonBattleFacade.
 */
using System;
using System.Linq;
using Fennelia.Networking;
using Zenject;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Server.Battle;

namespace SongsOfConquest.Common.Battle
{
    public class AddBattleTroopRestrictionCommand : ICommandContainer
    {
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
                // Requests sent by clients always fail; only server-created ones go on to the
                // troop check.
                if (!info.isServerCreatedRequest)
                {
                    return Fail();
                }

                // Counting instead of calling Any makes both a missing id (count 0) and an id
                // shared by two troops (count 2) fail.
                bool containsExactlyOneTroop = _battleFacade.Troops.All.Count(x => x.Id == request.BattleTroopId) == 1;
                return new ValidationResult(containsExactlyOneTroop);
            }

        }

        public class ResponseBuilder : AbstractBattleCommandResponseBuilder<Request>
        {
            protected override void BuildResponse(Request request, int clientID)
            {
                AddBattleResponse(new Response(request.BattleTroopId, request.Restriction));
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
                // No duplicate check happens here, so whether adding a restriction the troop
                // already has stores it twice is left to the Restrictions collection.
                _battleFacade.Troops.Get(response.BattleTroopId).Restrictions.Add(response.Restriction);
            }
        }
    }
}
