/*
 * Rebuilds the battle turn queue through BattleQueueUtilities.RecreateQueueWithoutCurrentTroop and
 * publishes the result. The builder passes the request's exclusion list, the bacteria lookup and
 * both round numbers to that utility. It then sends the new queue through
 * UpdateBattleQueueCommand, tagged with the request's CurrentRound.
 */
using System.Collections.Generic;
using Fennelia.Networking;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Server.Battle;
using Zenject;

namespace SongsOfConquest.Common.Battle
{
    public class RecreateBattleQueueCommand : ICommandContainer
    {
        public class Request : ICommandRequest
        {
            /// <summary>
            /// Passed unchanged to the queue utility along with both round numbers.
            /// </summary>
            public List<int> ExcludeFromRemovals;
            public int CurrentRound;
            public int LastEndTurnRound;
            
            public Request(List<int> excludeFromRemovals, int currentRound, int lastEndTurnRound)
            {
                ExcludeFromRemovals = excludeFromRemovals;
                CurrentRound = currentRound;
                LastEndTurnRound = lastEndTurnRound;
            }
        }
        
        public class RequestValidator : AbstractCommandRequestValidator<Request>
        {
            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
            {
                // Only requests created by the server are accepted.
                return new ValidationResult(info.isServerCreatedRequest);
            }
        }

        public class ResponseBuilder : AbstractBattleCommandResponseBuilder<Request>
        {
            [Inject] private IServerBattleFacade _battleFacade;
            [Inject] private IBacteriaLookup _bacteriaLookup;

            protected override void BuildResponse(Request request, int clientID)
            {
                var updatedQueue = BattleQueueUtilities.RecreateQueueWithoutCurrentTroop(_battleFacade, request.ExcludeFromRemovals, _bacteriaLookup, request.CurrentRound, request.LastEndTurnRound);

                // The new queue is sent with the round from the request, not with a round read
                // from the battle state.
                Add(new UpdateBattleQueueCommand.Request(updatedQueue, request.CurrentRound));
            }
        }
    }
}
