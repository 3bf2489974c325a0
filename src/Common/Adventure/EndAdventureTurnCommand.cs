/*
 * Ends the current adventure turn and moves play to the next one. The validator checks that the
 * client may take turns (unless the server created the request), that the game has started, that
 * the team is in the current turn and that an end-turn query succeeds; only server-created
 * requests may set ForcedByServer. The builder reads the old and new turn and whether a new round
 * or chapter begins, packs them into a client-cosmetic response, and queues town conversions and
 * start-of-turn autosaves for each non-neutral team of the new turn. The executor counts turns
 * ended while dead, stores the new turn number, calls PerformEndTurn and resets commander moves on
 * a new round.
 */
using System.Linq;
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using SongsOfConquest.Client.Adventure;
using SongsOfConquest.Common.Ai;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Map;
using SongsOfConquest.Server.Gamestate;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Adventure
{
    public class EndAdventureTurnCommand : ICommandContainer
    {
        public class Request : ICommandRequest
        {
            public int TeamId;
            /// <summary>
            /// Only server-created requests may set this; when set, the executor leaves timeout
            /// strikes uncleared.
            /// </summary>
            public bool ForcedByServer;

            public Request(int teamId, bool forcedByServer = false)
            {
                TeamId = teamId;
                ForcedByServer = forcedByServer;
            }
        }

        public class RequestValidator : AbstractCommandRequestValidator<Request>
        {
            // Injected
            [Inject] private ICommonAdventureFacade _adventureFacade;

            // Logic
            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
            {
                // This second check is necessary for multiclient setup, where no team is assigned for the connected clients
                if (!info.isServerCreatedRequest && !_adventureFacade.Teams.IsClientAllowedToMakeTurn(clientID))
                {
                    return Fail();
                }

                // Checked after the client check, so a client without turn rights fails before the
                // game state is looked at.
                if (!_adventureFacade.IsGameStarted)
                {
                    return Fail();
                }

                // The team must be taking part in the current turn; ending another team's turn
                // fails.
                if (_adventureFacade.Teams.IsNotInCurrentTurn(request.TeamId))
                {
                    return Fail();
                }

                // The builder repeats this query to learn whether the end starts a new round.
                if (!_adventureFacade.Teams.QueryEndTurn().Success)
                {
                    return Fail();
                }

                // Stops a client from marking its own request as forced by the server.
                if (request.ForcedByServer && !info.isServerCreatedRequest)
                {
                    return Fail();
                }

                return Succeed();
            }
        }

        public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
        {
            // Injected
            [Inject] private IServerAdventureFacade _adventureFacade;

            // Logic
            protected override void Build(Request request, int clientId)
            {
                // Read while building, before any response executes, so oldTurn is still the
                // current turn and newTurn the one after it.
                AdventureTurn oldTurn = _adventureFacade.Teams.GetCurrentTurn();
                AdventureTurn newTurn = _adventureFacade.Teams.GetNextTurn();
                QueryEndTurnResult queryResult = _adventureFacade.Teams.QueryEndTurn();
                bool isNewRound = queryResult.NewRound;
                // A new chapter needs a new round, GetChapter above 1 and GetPage equal to 1; e.g.
                // chapter 2 page 1 gives true, chapter 2 page 3 gives false, and chapter 1 never
                // counts.
                bool isNewChapter = isNewRound && _adventureFacade.Teams.GetChapter() > 1 && _adventureFacade.Teams.GetPage() == 1;

                AdventureRound newRound = null;
                // Round data is prepared only for the adaptive simultaneous style; otherwise
                // newRound stays null, the response keeps an empty string and PerformEndTurn
                // receives null.
                if (isNewRound && _adventureFacade.Teams.CurrentTurnStyle == TurnStyle.AdaptiveSimultaneous)
                {
                    newRound = _adventureFacade.CreateRoundData(TurnStyle.AdaptiveSimultaneous);
                }

                // The turn number is always current plus one, and the round number rises only on a
                // new round; e.g. ending a turn in round 4 gives old 4 and new 5 on a new round,
                // otherwise 4 and 4.
                Add(new Response(isNewRound, isNewChapter, oldTurn, newTurn, _adventureFacade.Teams.CurrentTurn + 1, request.ForcedByServer,
                        _adventureFacade.Teams.CurrentRound, isNewRound ? _adventureFacade.Teams.CurrentRound + 1 : _adventureFacade.Teams.CurrentRound, newRound),
                    ResponseProcessType.ClientCosmetic);

                // Loops over the teams of the upcoming turn, not the one ending.
                foreach (AdventureTurnTeamData turnTeamData in newTurn.Teams)
                {
                    if (!_adventureFacade.Teams.Get(turnTeamData.TeamId).GetIsNeutral())
                    {
                        // Convert towns if conversion is finished
                        var entities = _adventureFacade.MapEntities.GetAllOwnedEntities(turnTeamData.TeamId);
                        foreach (var entity in entities)
                        {
                            // Each owned town or settlement gets a conversion request at every
                            // turn start; whether a conversion happens is left to that command.
                            if (entity.Category is MapEntityCategory.Town or MapEntityCategory.Settlement)
                            {
                                Add(new ConvertTownCommand.Request(entity.Id, turnTeamData.TeamId));
                            }
                        }

                        // One autosave per non-neutral team, flagged as a start-of-turn save.
                        Add(new AutoSaveCommand.Request { TeamId = turnTeamData.TeamId, IsStartOfTurnSaving = true });
                    }
                }

                // When every team in the new turn is neutral and more than one team is alive, only
                // the first of those teams is marked ready.
                if(newTurn.Teams.All((x) => _adventureFacade.Teams.Get(x.TeamId).GetIsNeutral()) && _adventureFacade.Teams.GetAliveTeamCount() > 1)
                {
                    // Neutral teams in a match need to be ready/ended for the turn.
                    Add(new UpdateRoundDataCommand.Request(newTurn.Teams.First().TeamId, UpdateRoundDataAction.SetTeamAsReady));
                }
            }
        }

        public class Response : ICommandResponse
        {
            public bool IsNewRound;
            public bool IsNewChapter;
            public AdventureTurn OldTurn;
            public AdventureTurn NewTurn;
            public int NewTurnNumber;
            public bool ForcedByServer;
            public int OldRoundNumber;
            public int NewRoundNumber;
            /// <summary>
            /// JSON form of the prepared round; it stays null when no round was prepared.
            /// </summary>
            public string SerializedPreparedNextRound;

            /// <summary>
            /// Deserializes a new object on every read, and returns null when the string is null or
            /// empty.
            /// </summary>
            public AdventureRound PreparedNextRound
            {
                get
                {
                    if (string.IsNullOrEmpty(SerializedPreparedNextRound)) return null;
                    return JsonUtility.FromJson<AdventureRound>(SerializedPreparedNextRound);
                }
            }

            public Response(bool isNewRound, bool isNewChapter, AdventureTurn oldTurn, AdventureTurn newTurn, int newTurnNumber, bool forcedByServer, int oldRoundNumber = 0, int newRoundNumber = 0, AdventureRound preparedNextRound = null)
            {
                IsNewRound = isNewRound;
                IsNewChapter = isNewChapter;
                OldTurn = oldTurn;
                NewTurn = newTurn;
                NewTurnNumber = newTurnNumber;
                ForcedByServer = forcedByServer;
                OldRoundNumber = oldRoundNumber;
                NewRoundNumber = newRoundNumber;

                // Serialized only when a round was prepared, which the builder does only at a new
                // round in the adaptive simultaneous style.
                if (preparedNextRound != null)
                {
                    SerializedPreparedNextRound = JsonUtility.ToJson(preparedNextRound);
                }
            }
        }

        public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
        {
            // Injected
            [Inject] private ICommonAdventureFacade _adventureFacade;

            /// <summary>
            /// Optional injection, so this field may be null; it is used only on the server for a
            /// turn end that was not forced.
            /// </summary>
            [InjectOptional]
            private IAdventureTurnTimerManager _turnTimerManager;

            // Logic
            protected override void Execute(Response response, ExecutorInfo info)
            {
                // Iterates the teams of the turn that just ended, as captured by the builder.
                foreach (AdventureTurnTeamData turnTeamData in response.OldTurn.Teams)
                {
                    // Dead and empty commanders are included, so dead ones reach the counter
                    // below.
                    foreach (ICommanderState commanderState in _adventureFacade.Commanders.GetForTeam(turnTeamData.TeamId, includeDead: true, includeEmpty: true))
                    {
                        if (!commanderState.IsAlive)
                        {
                            // Grows by one for each ended turn while the commander is not alive.
                            commanderState.TurnsEndedAsDead++;
                        }
                    }

                    // Clear struck status on team being processed
                    if (!response.ForcedByServer && info.isServer)
                    {
                        // Skipped for forced ends, so a team whose turn the server ended keeps its
                        // strike.
                        _turnTimerManager.ClearTimeOutStrike(turnTeamData.TeamId);
                    }
                }

                // The turn number is stored before PerformEndTurn runs.
                _adventureFacade.Teams.CurrentTurn = response.NewTurnNumber;
                _adventureFacade.Teams.PerformEndTurn(response.PreparedNextRound);

                if (response.IsNewRound)
                {
                    // On a new round, every commander's move count is reset, whatever its team.
                    foreach (ICommanderState commander in _adventureFacade.Commanders.All)
                    {
                        commander.MovesTaken = 0;
                    }
                }
            }
        }
    }
}
