/*
 * Rebuilds the current round's turn queue for a new TurnStyle and carries each team's ready, alive
 * and in-battle flags over from the old round. The validator passes server-created requests, and
 * client requests only when a current game exists and this side is hosting. The builder compares
 * the old round with the rebuilt one. It emits nothing if the style and team order are unchanged;
 * otherwise it adds a global Response carrying both rounds. The executor then swaps in the new
 * round on every receiver.
 */
using SongsOfConquest.Server.Gamestate;
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using Zenject;
using SongsOfConquest.Common.Gamestate;

namespace SongsOfConquest.Common.Adventure {
    public class UpdateAndResortTurnStyleCommand : ICommandContainer {
        public class Request : ICommandRequest {
            public TurnStyle TurnStyle;

            public Request(TurnStyle turnStyle) {
                TurnStyle = turnStyle;
            }
        }

        public class RequestValidator : AbstractCommandRequestValidator<Request> {
            [Inject]
            private ILavaNetManager _lavaNetManager;

            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info) {
                // Server-created requests skip the hosting checks.
                if (info.isServerCreatedRequest) {
                    return Succeed();
                }

                if (_lavaNetManager.currentGame == null) {
                    return Fail();
                }

                if (!_lavaNetManager.currentGame.isHosting) {
                    return Fail();
                }

                return Succeed();
            }
        }

        public class ResponseBuilder : AbstractCommandResponseBuilder<Request> {
            [Inject]
            private IServerAdventureFacade _adventureFacade;

            protected override void Build(Request request, int clientID) {
                var oldRoundData = _adventureFacade.Teams.GetRoundData();
                // The rebuild happens before the comparison because the check below needs the
                // finished queue.
                var newRoundData = ResortAndKeepData(_adventureFacade, request.TurnStyle);

                // Only the style and the team-ID order are compared, so a rebuild that keeps both
                // sends no response.
                if (oldRoundData.TurnStyle == newRoundData.TurnStyle && HasIdenticalTeamQueue(oldRoundData, newRoundData)) {
                    return;
                }

                Add(new Response(oldRoundData, newRoundData), ResponseProcessType.Global);
            }

            /// <summary>
            /// Static and public, so callers other than Build can rebuild a round the same way. The
            /// rebuilt round keeps the current round number.
            /// </summary>
            public static AdventureRound ResortAndKeepData(IServerAdventureFacade adventureFacade, TurnStyle turnStyle) {
                var newRoundData = adventureFacade.CreateRoundData(turnStyle);
                newRoundData.RoundNumber = adventureFacade.Teams.CurrentRound;
            
                // This ends up holding the count of leading turns whose teams, together with every
                // team in earlier turns, are all ready or dead. The flag below goes false at the
                // first alive team that isn't ready and never returns to true. For example, with
                // turns [A ready], [B alive and not ready], [C ready], the count is 1.
                int numIncompleteTurns = 0;

                //This should conceivably never happen, only for the first turn if everyone is in this state.
                bool allCompleteStart = true;

                foreach (var turn in newRoundData.TurnQueue) {
                    foreach (var teamData in turn.Teams) {
                        var oldData = adventureFacade.Teams.GetTurnData(teamData.TeamId);
                            
                        //There's a risk of making a new team an infinite turn,
                        //but that's fine for a new team because the turn will reset them.
                    
                        if (oldData == null) {
                            var team = adventureFacade.Teams.Get(teamData.TeamId);
                            // A team with no previous turn data starts not ready and not in
                            // battle. It counts as alive only if the team exists and is alive; a
                            // dead or missing team counts as complete.
                            oldData = new AdventureTurnTeamData {
                                IsReadyToEndTurn = false,
                                IsAlive = team?.IsAlive ?? false,
                                IsCurrentlyInBattle = false,
                            };
                        }
                    
                        if (!oldData.IsReadyToEndTurn && oldData.IsAlive) {
                            allCompleteStart = false;
                        }

                    
                        // Copying the old flags means reordering does not reset anyone's readiness
                        // or battle state.
                        teamData.IsAlive = oldData.IsAlive;
                        teamData.IsCurrentlyInBattle = oldData.IsCurrentlyInBattle;
                        teamData.IsReadyToEndTurn = oldData.IsReadyToEndTurn;
                    }

                    if (allCompleteStart) {
                        numIncompleteTurns++;
                    }
                }

                // The count becomes the current turn index. If every turn is complete, it equals
                // the queue length.
                newRoundData.CurrentTurnIndex = numIncompleteTurns;

                return newRoundData;
            }

            /// <summary>
            /// Returns true only when both rounds have the same number of turns, and each turn
            /// lists the same team IDs in the same order; the flags and the turn index are ignored.
            /// </summary>
            private bool HasIdenticalTeamQueue(AdventureRound a, AdventureRound b) {
                if (a.TurnQueue.Count != b.TurnQueue.Count) {
                    return false;
                }

                for (int i = 0; i < a.TurnQueue.Count; i++) {
                    var turnA = a.TurnQueue[i];
                    var turnB = b.TurnQueue[i];

                    if (turnA.Teams.Count != turnB.Teams.Count) {
                        return false;
                    }

                    for (int j = 0; j < turnA.Teams.Count; j++) {
                        var teamIdA = turnA.Teams[j];
                        var teamIdB = turnB.Teams[j];

                        if (teamIdA.TeamId != teamIdB.TeamId) {
                            return false;
                        }
                    }
                }

                return true;
            }
        }

        public class Response : ICommandResponse {
            public AdventureRound OldRoundData;
            public AdventureRound NewRoundData;

            public Response(AdventureRound oldRoundData, AdventureRound newRoundData) {
                OldRoundData = oldRoundData;
                NewRoundData = newRoundData;
            }
        }

        public class ResponseExecutor : AbstractCommandResponseExecutor<Response> {
            [Inject]
            private ICommonAdventureFacade _adventureFacade;

            protected override void Execute(Response response, ExecutorInfo info) {
                // Only NewRoundData is applied; the old round travels along in the response but is
                // not used here.
                _adventureFacade.Teams.ReplaceRoundData(response.NewRoundData);
            }
        }
    }
}
