/*
 * Resets a battle troop's per-turn action counters and puts it back into the current round of the
 * battle queue. Only server-created requests for an existing troop pass validation. The builder
 * emits a Response, whose executor zeroes the counters on the troop state. It then edits a copy of
 * the queue and chains an UpdateBattleQueueCommand request carrying the initiative-sorted result.
 */
using System.Collections;
using System.Collections.Generic;
using SongsOfConquest.Common.Battle;
using Fennelia.Networking;
using Fennelia.Utilities;
using SongsOfConquest.Server.Battle;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Battle
{
    public class RefreshBattleTroopCommand : ICommandContainer
    {
        public class Request : ICommandRequest
        {
            public int BattleTroopId;
            public int CurrentRound;
            public int LastEndTurnRound;

            public Request(int battleTroopId, int currentRound, int lastEndTurnRound)
            {
                BattleTroopId = battleTroopId;
                CurrentRound = currentRound;
                LastEndTurnRound = lastEndTurnRound;
            }
        }

        public class RequestValidator : AbstractCommandRequestValidator<Request>
        {
            [Inject] private ICommonBattleFacade _battleFacade;

            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
            {
                return new ValidationResult(
                    info.isServerCreatedRequest &&
                    _battleFacade.Troops.Get(request.BattleTroopId) != null);
            }
        }

        public class Response : ICommandResponse
        {
            public int BattleTroopId;


            public Response(int battleTroopId)
            {
                BattleTroopId = battleTroopId;
            }
        }


        public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
        {
            [Inject] private ICommonBattleFacade _battleFacade;

            protected override void Execute(Response response, ExecutorInfo info)
            {
                // Clears MovesTaken plus the three attack counters that RegisterTroopAttackCommand
                // increments.
                var battleTroopState = _battleFacade.Troops.Get(response.BattleTroopId);
                battleTroopState.AttacksMade = 0;
                battleTroopState.MovesTaken = 0;
                battleTroopState.RetaliationsMade = 0;
                battleTroopState.AttacksOfOpportunityMade = 0;
            }
        }

        public class ResponseBuilder : AbstractBattleCommandResponseBuilder<Request>
        {
            [Inject] private IServerBattleFacade _battleFacade;
            [Inject] private Common.Bacterias.IBacteriaLookup _bacteriaLookup;

            protected override void BuildResponse(Request request, int clientID)
            {
                AddBattleResponse(new Response(request.BattleTroopId));

                int currentRound = _battleFacade.Queue.CurrentRound;
                // Only a copy is edited here; the live queue is replaced only through the
                // UpdateBattleQueueCommand request added at the end.
                var newQueue = _battleFacade.Queue.Copy() as List<QueuedTroop>;
                // A troop that already has an entry for the current round gets that entry rebuilt
                // in place instead of a second entry.
                if (_battleFacade.Queue.IsInRound(request.BattleTroopId, currentRound))
                {
                    RefreshQueuedTroopInRound(newQueue, request.BattleTroopId, currentRound);
                }
                else
                {
                    // The default is just before the last entry. An empty queue would give -1,
                    // which List.Insert rejects, so a non-empty queue is expected.
                    int insertIndex = newQueue.Count - 1;
                    Vector2Int startingPosition = Vector2Int.zero;
                    // Inserts right after the first entry of the current round. Example: [A round
                    // 1, B round 2, C round 2] with current round 2 stops at B (i=1), so the troop
                    // goes in at index 2. Its StartingPosition is found only if its own entry
                    // comes at or before that stop; otherwise Vector2Int.zero is used.
                    for (int i = 0; i < newQueue.Count; i++)
                    {
                        QueuedTroop queuedTroop = newQueue[i];
                        if (queuedTroop.Id == request.BattleTroopId)
                        {
                            startingPosition = queuedTroop.StartingPosition;
                        }

                        if (queuedTroop.Round == currentRound)
                        {
                            insertIndex = i + 1;
                            break;
                        }
                    }

                    newQueue.Insert(insertIndex, new QueuedTroop(request.BattleTroopId, startingPosition, currentRound, false));
                }

                // Sorting uses the request's CurrentRound and LastEndTurnRound, not the round read
                // from the queue above.
                Add(new UpdateBattleQueueCommand.Request(BattleQueueUtilities
                        .InitiativeSortWithoutCurrentTroop(_battleFacade, newQueue, _bacteriaLookup,
                            request.CurrentRound, request.LastEndTurnRound), request.CurrentRound,
                    false));
            }

            /// <summary>
            /// Replaces only the first entry matching both id and round and keeps its
            /// StartingPosition. Nothing changes if no entry matches.
            /// </summary>
            private void RefreshQueuedTroopInRound(List<QueuedTroop> newQueue, int battleTroopId, int round)
            {
                for (int i = 0; i < newQueue.Count; i++)
                {
                    QueuedTroop queuedTroop = newQueue[i];
                    if (queuedTroop.Id == battleTroopId && queuedTroop.Round == round)
                    {
                        newQueue[i] = new QueuedTroop(battleTroopId, queuedTroop.StartingPosition, round, false);
                        return;
                    }
                }
            }
        }
    }
}
