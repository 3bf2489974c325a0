/*
 * Ends the acting troop's battle turn in three stages that share the battle facade's state. The
 * validator rejects the request unless a battle is active, the troop is the current one and, for
 * client requests, the client belongs to the current team. The builder then advances the server
 * queue, either by waiting or by moving to the next turn, and checks whether the battle is over.
 * If it is not, the builder queues a response and follow-up commands. The executor applies the
 * response by resetting per-troop spell counts, advancing the turn counters and clearing the
 * dynamic map cache.
 */
using Fennelia.Networking;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Server.Battle;
using Zenject;

namespace SongsOfConquest.Common.Battle
{
    public class EndBattleTurnCommand : ICommandContainer
    {
        /// <summary>
        /// Failure codes passed to Fail by the validator, one for each rejected condition.
        /// </summary>
        public const byte BattleNotActive = 10;
        public const byte ClientNotOwnerOfTroop = 11;
        public const byte TroopIsNotCurrent = 12;


        public class Request : ICommandRequest
        {
            public int TroopId;
            /// <summary>
            /// When true, the builder reorders the queue with BattleQueueUtilities.Wait instead of
            /// NextTurn, and the flag is copied into the Response.
            /// </summary>
            public bool EndedBecauseOfWait;

            public Request(int troopId, bool endedBecauseOfWait = false)
            {
                TroopId = troopId;
                EndedBecauseOfWait = endedBecauseOfWait;
            }
        }

        public class RequestValidator : AbstractCommandRequestValidator<Request>
        {
            [Inject]
            private ICommonBattleFacade _battleFacade;
            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
            {
                if (!_battleFacade.IsBattleActive) return Fail(BattleNotActive);
                // A request for a troop whose turn has already passed fails here, because it no
                // longer matches Troops.Current.
                if (request.TroopId != _battleFacade.Troops.Current.Id) return Fail(TroopIsNotCurrent);
                // Requests created by the server skip the ownership check. A client request must
                // come from a client in the current team.
                if (!info.isServerCreatedRequest 
                    && !_battleFacade.Teams.GetContainsClient(_battleFacade.Teams.Current.Id, clientID)) return Fail(ClientNotOwnerOfTroop);
                return Succeed();
            }
        }

        public class ResponseBuilder : AbstractBattleCommandResponseBuilder<Request>
        {
            [Inject]
            private IServerBattleFacade _battleFacade;
            [Inject]
            private ILog _log;
            [Inject]
            private IBacteriaLookup _bacteriaLookup;


            protected override void BuildResponse(Request request, int clientID)
            {
                var requestedTroopId = request.TroopId;
                // The builder takes the current troop from the head of the server queue, not from
                // Troops.Current as the validator does, so the two can disagree.
                var currentId = _battleFacade.Queue[0].Id;
                // The copy starts as the unchanged queue, so on a mismatch the next troop is
                // simply the existing head.
                var fullQueue = _battleFacade.Queue.Copy() as System.Collections.Generic.List<QueuedTroop>;
                if (requestedTroopId != currentId)
                {
                    // On a mismatch the queue is not advanced, and an error is logged only if the
                    // requested troop is still alive. For example, a request for troop 7 while
                    // troop 9 heads the queue makes troop 9 the next troop.
                    if (_battleFacade.Troops.Get(requestedTroopId).GetIsAlive()) //if alive, we should have ended the same turn
                    {
                        _log.Error($"Tried to end turn with mismatch in troops that ended turn. Want to end for:{requestedTroopId}. But the first troop in the queue is: {currentId}. This is a known race condition.");
                    }
                }
                else
                {
                    fullQueue = request.EndedBecauseOfWait
                        ? BattleQueueUtilities.Wait(_battleFacade)
                        : BattleQueueUtilities.NextTurn(_battleFacade, _bacteriaLookup);

                    // This is added before the outcome check, so the queue update is sent even
                    // when the battle then ends.
                    Add(new UpdateBattleQueueCommand.Request(fullQueue, _battleFacade.Queue.CurrentRound));
                }
                
                // Read from the head of the queue, so the queue must not be empty.
                var nextTroop = fullQueue[0];
                // Any outcome other than Undecided adds a game-over command and returns early. In
                // that case no Response, new-round or essence command is added.
                if (BattleCalculator.GetBattleOutcome(
                        _battleFacade.Commanders.Attacker,
                        _battleFacade.Commanders.Defender,
                        _battleFacade.Troops.All) != BattleOutcome.Undecided)
                {
                    Add(new BattleGameOverCommand.Request());
                    return;
                }

                // For example, if LastEndTurnRound is 2 and the next troop is in round 3, a new
                // round starts. The executor then stores 3 as LastEndTurnRound.
                if (nextTroop.Round > _battleFacade.Queue.LastEndTurnRound)
                {
                    Add(new NewBattleRoundCommand.Request());
                }
                
                // The wait flag comes before the two team ids, in the constructor's parameter
                // order.
                AddBattleResponse(new Response(
                        requestedTroopId,
                        nextTroop.Id,
                        request.EndedBecauseOfWait,
                        _battleFacade.Troops.Get(nextTroop.Id).TeamId,
                        _battleFacade.Troops.Get(requestedTroopId).TeamId,
                        nextTroop.Round
                ));
                Add(new TroopGenerateEssenceCommand.Request(nextTroop.Id, -1));
            }
        }

        public class Response : ICommandResponse
        {
            public int StackThatEndedTurnId;
            public int NewTurnTroopId;
            public int NewTeamId;
            public int PreviousTeamId;
            public bool EndedBecauseOfWait;
            /// <summary>
            /// Round of the troop that now acts. The executor writes it to LastEndTurnRound, which
            /// the builder compares against on the next end of turn.
            /// </summary>
            public int CurrentEndTurnRound;

            public Response(int stackThatEndedTurnId, int newTurnTroopId, bool endedBecauseOfWait, int newTeamId, int previousTeamId, int currentEndTurnRound)
            {
                StackThatEndedTurnId = stackThatEndedTurnId;
                NewTurnTroopId = newTurnTroopId;
                EndedBecauseOfWait = endedBecauseOfWait;
                NewTeamId = newTeamId;
                PreviousTeamId = previousTeamId;
                CurrentEndTurnRound = currentEndTurnRound;
            }
        }

        public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
        {
            [Inject]
            private ICommonBattleFacade _battleFacade;

            protected override void Execute(Response response, ExecutorInfo info)
            {
                // Spell counts for both commanders are reset, whichever side acted.
                _battleFacade.Commanders.Attacker.SpellsCastDuringCurrentTroop = 0;
                _battleFacade.Commanders.Defender.SpellsCastDuringCurrentTroop = 0;
                _battleFacade.Queue.CurrentTurn++;
                _battleFacade.Queue.CurrentTroopId = response.NewTurnTroopId;
                _battleFacade.Queue.LastEndTurnRound = response.CurrentEndTurnRound;

                //Its very important to reset the dynamic map Chache before calculating next turn because its heavily used there.
                _battleFacade.Troops.ResetDynamicMapCache(); 
            }
        }
    }
}
