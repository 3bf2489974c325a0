/*
 * Network command asking for a quick battle to be replayed in manual mode. The request carries the
 * battle map, both commanders, their troop placements and the attacker's post-battle actions. The
 * validator checks that both commanders exist and that the sending client belongs to either side,
 * unless the server created the request. The builder copies every field into a Response sent to
 * all clients, and the executor shown here clears the common battle facade.
 */
using Fennelia.Networking;
using Fennelia.UtilityAI;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Map;
using Zenject;

namespace SongsOfConquest.Common.Battle
{
    public class ReplayQuickBattleInManualCommand : ICommandContainer
    {
        public class Request : ICommandRequest
        {
            public MapFormat Map;
            public int AttackingCommanderId;
            public BattleTroopPlacementDefinition[] AttackerPlacements;
            public PostBattleAction[] AttackerPostBattleActions;
            public int DefendingCommanderId;
            public BattleTroopPlacementDefinition[] DefenderPlacements;
        }

        public class RequestValidator : AbstractCommandRequestValidator<Request>
        {
            [Inject]
            private ICommonAdventureFacade _facade;

            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
            {
                var attackingCommander = _facade.Commanders.Get(request.AttackingCommanderId);
                var defendingCommander = _facade.Commanders.Get(request.DefendingCommanderId);

                // A null result for either commander fails validation before any team lookups are
                // made.
                if (attackingCommander == null || defendingCommander == null)
                    return Fail();

                var attackerTeamId = attackingCommander.TeamId;
                var defenderTeamId = defendingCommander.TeamId;

                var containsClientAttacker = _facade.Teams.GetContainsClient(attackerTeamId, clientID);
                var containsClientDefender = _facade.Teams.GetContainsClient(defenderTeamId, clientID);
                var isServerRequest = info.isServerCreatedRequest;

                // For example, a client on neither team is rejected, while a client on only the
                // defending team passes; server-created requests pass regardless of which team the
                // client belongs to.
                if (!(containsClientAttacker || containsClientDefender) && !isServerRequest)
                    return Fail();

                return Succeed();
            }
        }

        public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
        {
            protected override void Build(Request request, int clientID)
            {
                // Every request field is passed through unchanged and broadcast, so all clients
                // receive the same replay setup.
                Add(new Response
                {
                    Map = request.Map,
                    AttackingCommanderId = request.AttackingCommanderId,
                    AttackerPlacements = request.AttackerPlacements,
                    AttackerPostBattleActions = request.AttackerPostBattleActions,
                    DefendingCommanderId = request.DefendingCommanderId,
                    DefenderPlacements = request.DefenderPlacements
                }, Fennelia.Networking.Commands.ResponseProcessType.ToAllClients);
            }
        }
        
        [System.Serializable]
        public class Response : ICommandResponse
        {
            public MapFormat Map;
            public int AttackingCommanderId;
            public BattleTroopPlacementDefinition[] AttackerPlacements;
            public PostBattleAction[] AttackerPostBattleActions;
            public int DefendingCommanderId;
            public BattleTroopPlacementDefinition[] DefenderPlacements;
        }

        public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
        {
            [Inject]
            private ICommonBattleFacade _battleFacade;
            
            protected override void Execute(Response response, ExecutorInfo info)
            {
                // Any battle state left from the quick battle is cleared so the replay begins from
                // an empty battle facade.
                _battleFacade.Clear();
            }
        }
    }
}
