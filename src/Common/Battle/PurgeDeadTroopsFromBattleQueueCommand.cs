/*
 * Drops troops from the battle turn queue according to
 * BattleQueueUtilities.PurgeDeadTroopsFromQueue. The builder runs that utility on a copy of the
 * server queue and publishes the result through UpdateBattleQueueCommand.
 */
using System.Collections.Generic;
using Fennelia.Networking;
using SongsOfConquest.Server.Battle;
using Zenject;

namespace SongsOfConquest.Common.Battle
{
    public class PurgeDeadTroopsFromBattleQueueCommand: ICommandContainer
    {
        public class Request : ICommandRequest { }


        public class RequestValidator : AbstractCommandRequestValidator<Request>
        {
            [Inject] private ICommonBattleFacade _battleFacade;
            
            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
            {
                // Needs a request created by the server and a battle in progress.
                return new ValidationResult(info.isServerCreatedRequest && _battleFacade.IsBattleActive);
            }
        }

        public class ResponseBuilder : AbstractBattleCommandResponseBuilder<Request>
        {
            [Inject] private IServerBattleFacade _battleFacade;
            
            protected override void BuildResponse(Request request, int clientID)
            {
                // Works on a copy of the queue and sends it with the queue's current round
                // unchanged.
                List<QueuedTroop> queue = BattleQueueUtilities.PurgeDeadTroopsFromQueue(_battleFacade, _battleFacade.Queue.Copy());
                Add(new UpdateBattleQueueCommand.Request(queue, _battleFacade.Queue.CurrentRound));
            }
        }
    }
}
