/*
 * Asks the client that owns a team to write an autosave. Only the server may create and validate
 * the request. The validator requires a started game and a team that has a client, and
 * start-of-turn saves also need the team's turn and a round that matches the autosave frequency.
 * The builder unicasts an empty Response to that team's client. The executor ignores it on the
 * server, so only the client saves, using the level's start mode.
 */
using System.Threading;
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using SongsOfConquest.Client.Settings;
using SongsOfConquest.Common.Gamestate;
using Zenject;

namespace SongsOfConquest.Common.Entities.Adventure
{
    public class AutoSaveCommand : ICommandContainer
    {
        public class Request : ICommandRequest
        {
            public int TeamId;
            /// <summary>
            /// When true, the save is limited to the team's own turn and to every
            /// FrequencyOfAutoSaves-th round. Other saves skip these checks.
            /// </summary>
            public bool IsStartOfTurnSaving;
        }

        public class RequestValidator : AbstractCommandRequestValidator<Request>
        {
            [Inject] private ICommonAdventureFacade _adventureFacade;
            [Inject] private IClientSettings _clientSettings;

            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
            {
                if (!_adventureFacade.IsGameStarted)
                {
                    return Fail();
                }

                if (!_adventureFacade.Teams.HasClient(request.TeamId))
                {
                    return Fail();
                }

                if (request.IsStartOfTurnSaving)
                {
                    if (!_adventureFacade.Teams.IsInCurrentTurn(request.TeamId))
                    {
                        return Fail();
                    }
                    // Rounds are counted from 1. With a frequency of 3, rounds 1, 4 and 7 give
                    // (round - 1) % 3 == 0 and save, while round 0 never does.
                    var shouldAutoSave =
                        _adventureFacade.Teams.CurrentRound > 0 &&
                        (_adventureFacade.Teams.CurrentRound - 1) % _clientSettings.FrequencyOfAutoSaves == 0;
                    if (!shouldAutoSave)
                    {
                        return Fail();
                    }
                }

                return new ValidationResult(info.isValidatingOnServer
                                            && info.isServerCreatedRequest);
            }
        }

        public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
        {
            [Inject] private ICommonAdventureFacade _adventureFacade;
            protected override void Build(Request request, int clientID)
            {
                var client = _adventureFacade.Teams.GetClientForTeam(request.TeamId);
                Add(new Response(), ResponseProcessType.Unicast, client);
            }
        }

        public class Response : ICommandResponse
        {
        }

        public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
        {
            [Inject] private ICommonAdventureFacade _adventureFacade;
            [Inject] private IGameSaver _gameSaver;

            protected override void Execute(Response response, ExecutorInfo info)
            {
                if (info.isServer)
                {
                    return;
                }

                // The default CancellationToken cannot be cancelled, so nothing here can stop the
                // save once started.
                _gameSaver.AutoSave(_adventureFacade.Level.StartInfo.Mode, default(CancellationToken));
            }
        }
    }
}
