/*
 * Switches a lobby team between human and AI control and sets its AI difficulty. The validator
 * checks map-forced AI, hosting and ready state, client occupancy, no-op requests and liveness
 * during Loading. On the server, the builder emits the mode response. When a human slot becomes
 * AI, it also adds a generated-name response before it and random faction and starting-wielder
 * requests after it. The executor writes mode and difficulty into the team state and rebuilds its
 * player settings.
 */
using System.Collections.Generic;
using System.Linq;
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.Ai;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.Common.Utilities;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Lobby.Commands
{
    public class SetAiModeLobbyCommand : ICommandContainer
    {
        public class Request : ICommandRequest
        {
            public int          TeamId;
            public AiMode       Mode;
            public AiDifficulty Difficulty;
            public Request(int teamId, AiMode mode, AiDifficulty difficulty)
            {
                TeamId     = teamId;
                Mode       = mode;
                Difficulty = difficulty;
            }
        }


        public class RequestValidator : AbstractCommandRequestValidator<Request>
        {
            [Inject] private ICommonLobbyFacade _facade;

            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
            {
                var forcedAi = _facade.CurrentMap.ForcedAis.FirstOrDefault(x => x.Team == request.TeamId);
                
                // A forced team rejects every change when ForceMode is set. Otherwise it may
                // change mode or difficulty but can never be switched Off.
                if (forcedAi != null && forcedAi.IsForced) // Check if is forced
                {
                    if (forcedAi.ForceMode || request.Mode == AiMode.Off) // Can not change
                    {
                        return Fail();
                    }
                }
                
                
                // Non-hosts may only pass requests that the server itself created.
                if (!_facade.IsHosting && !info.isServerCreatedRequest)
                {
                    return Fail();
                }

                // A host who is marked ready can no longer edit AI slots.
                if (_facade.IsHosting && _facade.LocalIsReady)
                {
                    return Fail();
                }

                // A team occupied by a client cannot be put under AI control.
                if (_facade.HasClient(request.TeamId))
                {
                    return Fail();
                }
                
                var state = _facade.GetTeamState(request.TeamId);

                // A request that repeats the current mode and difficulty fails, so no response is
                // produced for it.
                if (state.AiMode == request.Mode && state.AiDifficulty == request.Difficulty)
                {
                    return Fail();
                }

                // While loading, only teams that are still alive may change.
                if (_facade.StateType == LobbyStateType.Loading&& !state.IsAlive)
                {
                    return Fail();
                }

                return Succeed();
            }
        }


        public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
        {
            [Inject] private IServerLobbyFacade              _facade;
            [Inject] private ILocalizationHandler            _localizationHandler;
            [Inject] private IPlatformNameManager            _platformNameManager;

            protected override void Build(Request request, int clientID)
            {

                var state = _facade.GetTeamState(request.TeamId);

                // Only a change from Off to an AI mode counts. Switching between AI modes or back
                // to Off does not rename the team or reroll its faction and wielder.
                var isBecomingAi = state.AiMode == AiMode.Off && request.Mode != AiMode.Off;

                if (isBecomingAi)
                {
                    // The generator is given every team's stored name, this team's own included.
                    var names = new List<string>();
                    foreach (var otherTeamState in _facade.AllTeams)
                    {
                        names.Add(otherTeamState.StoredName);
                    }

                    var nameToUse = NameGenerator.GetPlayerName(_localizationHandler, names);
                    Add(new SetTeamNameLobbyCommand.Response(state.Id, nameToUse));
                }
                
                // The server flag is set during building, before any of the queued responses
                // execute.
                _facade.NetworkTeamManager.SetComputerControlled(request.TeamId, request.Mode != AiMode.Off);
                Add(new Response(request.TeamId, request.Mode, request.Difficulty));

                if (isBecomingAi)
                {
                    // These are added as requests, so they pass through their own validators
                    // instead of changing state directly.
                    Add(new SetFactionLobbyCommand.Request(request.TeamId, LobbyPlayerSettings.FactionIndexRandom));
                    Add(new SetStartingWielderLobbyCommand.Request(request.TeamId, CommanderReference.Random));
                }
                


            }


        }


        public class Response : ICommandResponse
        {
            public int          TeamId;
            public AiMode       Mode;
            public AiDifficulty Difficulty;
            public Response(int teamId, AiMode mode, AiDifficulty difficulty)
            {
                TeamId     = teamId;
                Mode       = mode;
                Difficulty = difficulty;
            }
        }


        public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
        {
            [Inject] private ICommonLobbyFacade                                      _facade;
            
            [Inject] private IAiAdventureDifficultySettings                          _aiAdventureDifficultySettings;
            protected override void Execute(Response response, ExecutorInfo info)
            {
                var state = _facade.GetTeamState(response.TeamId);
                state.AiMode = response.Mode;
                state.AiDifficulty = response.Difficulty;
                
                // Settings always restart from defaults. AI teams get difficulty-derived values,
                // human teams in Loading get their OriginalPlayerSettings copied back, and other
                // human teams keep the defaults.
                state.PlayerSettings = new LobbyPlayerSettings();
                if (state.AiMode == AiMode.On)
                {
                    state.PlayerSettings.SetFromAiDifficulty(_aiAdventureDifficultySettings, state.AiDifficulty);
                }
                else
                {
                    if (_facade.StateType == LobbyStateType.Loading)
                    {
                        state.PlayerSettings.CopyFrom(state.OriginalPlayerSettings);
                    }
                

                }
                
            }
        }
    }
}
