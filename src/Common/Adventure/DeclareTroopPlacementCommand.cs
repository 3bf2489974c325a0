/*
 * Passes the placements and the quick-battle choice from request to response without changing
 * them. The validator only requires that the commander exists and that the number of placements
 * matches the number of that commander's battling troops; unlike the other commands here, it does
 * not require a server-created request. The builder echoes the fields into a Response, and the
 * executor changes no state, so the data travels only inside the Response.
 */
using System.Linq;
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using Zenject;

namespace SongsOfConquest.Common.Adventure
{
    // Sends troop battle placement information from client to server.
    // Client declares how they want their troops placed.
    public class DeclareTroopPlacementCommand : ICommandContainer
    {
        public class Request : ICommandRequest
        {
            public int CommanderId;
            public BattleTroopPlacementDefinition[] TroopPlacements;
            public bool WantsQuickBattle;
            public Request(int commanderId, BattleTroopPlacementDefinition[] troopPlacements, bool wantsQuickBattle)
            {
                CommanderId = commanderId;
                TroopPlacements = troopPlacements;
                WantsQuickBattle = wantsQuickBattle;
            }
        }

        public class RequestValidator : AbstractCommandRequestValidator<Request>
        {
            [Inject] private ICommonAdventureFacade _facade;

            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
            {
                var commander = _facade.Commanders.Get(request.CommanderId);
                if (commander == null)
                {
                    return Fail();
                }

                // Only counts are compared, not the content of each placement: for example, a
                // commander with 4 battling troops needs exactly 4 entries. Count() walks the
                // whole sequence returned by the facade.
                bool isValidTroopPlacementCount =
                    _facade.GetAllBattlingTroopsForCommander(request.CommanderId).Count() ==
                    request.TroopPlacements.Length;
                // The result is built directly from the comparison rather than through Fail or
                // Succeed.
                return new ValidationResult(isValidTroopPlacementCount);
            }
        }

        public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
        {
            protected override void Build(Request request, int clientID)
            {
                // The placement array is passed by reference into the Response, so the request and
                // the response share the same array.
                Add(new Response(request.CommanderId, request.TroopPlacements, request.WantsQuickBattle),
                    ResponseProcessType.ForceExecuteAsServer);
            }
        }
        
        public class Response : ICommandResponse
        {
            public int CommanderId;
            public BattleTroopPlacementDefinition[] TroopPlacements;
            public bool WantsQuickBattle;
            public Response(int commanderId, BattleTroopPlacementDefinition[] troopPlacements, bool wantsQuickBattle)
            {
                CommanderId = commanderId;
                TroopPlacements = troopPlacements;
                WantsQuickBattle = wantsQuickBattle;
            }
        }

        public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
        {
            protected override void Execute(Response response, ExecutorInfo info)
            {
                // Intentionally empty.
            }
        }
    }
}
