/*
 * Handles a troop's wait action in battle. The Validator gates the request. On the server, the
 * ResponseBuilder emits a Response carrying the current troop id and queues an
 * EndBattleTurnCommand request flagged true. The ResponseExecutor does no work of its own.
 */
using System.Collections.Generic;
using Fennelia.Networking;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Server.Battle;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Battle
{
    public class WaitBattleTurnCommand : ICommandContainer
    {
        public class Request : ICommandRequest
        {
        }

        public class Validator : AbstractCommandRequestValidator<Request>
        {
            [Inject] private ICommonBattleFacade _battleFacade;

            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
            {
                // Server-created requests skip the ownership check, but a client request must come
                // from a client in the current team.
                if (!info.isServerCreatedRequest && !_battleFacade.Teams.GetContainsClient(_battleFacade.Teams.Current.Id, clientID))
                {
                    return Fail();
                }

                var nextTroop = _battleFacade.Queue[0];
                var turnsLeft = _battleFacade.Queue.TurnsLeftInRound;
                // A queue head that has already waited cannot wait again.
                if (nextTroop.HasWaited)
                {
                    return Fail();
                }

                // With one or no turns left in the round the request fails. This check also runs
                // before Queue[1] is read below.
                if (turnsLeft <= 1)
                {
                    return Fail();
                }

                // The current troop can't wait once it has moved.
                if (_battleFacade.Troops.Current.GetDidMove())
                {
                    return Fail();
                }

                if (_battleFacade.Queue[1].HasWaited) // cant wait if already waited
                {
                    return Fail();
                }

                return Succeed();
            }
        }

        public class ResponseBuilder : AbstractBattleCommandResponseBuilder<Request>
        {
            [Inject] private IServerBattleFacade _battleFacade;

            protected override void BuildResponse(Request request, int clientID)
            {
                var attacker = _battleFacade.Troops.Current;
                AddBattleResponse(new Response(attacker.Id));
                // The turn ends through a separate EndBattleTurnCommand request, so the wait's own
                // Response changes nothing when executed.
                Add(new EndBattleTurnCommand.Request(attacker.Id, true));
            }
        }

        public class Response : ICommandResponse
        {
            public int TroopId;

            public Response(int troopId)
            {
                TroopId = troopId;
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
