/*
 * Renames a team in the lobby. The validator rejects the request while loading, when the map
 * forces a name for the team, when the name is blank, or when it matches the current name after
 * trimming. Human teams may then be renamed only by their owner before they are ready. AI teams
 * may be renamed only by the host while the local player is not ready. The builder echoes the
 * request, and the executor stores the name as the team's StoredName.
 */
using System;
using System.Linq;
using Fennelia.Networking;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.Ai;
using Zenject;

namespace SongsOfConquest.Common.Lobby.Commands
{
    public class SetTeamNameLobbyCommand : ICommandContainer
    {
        public class Request : ICommandRequest
        {
            public int TeamId;
            public string Name;

            public Request(int teamId, string name)
            {
                TeamId = teamId;
                Name = name;
            }
        }

        public class RequestValidator : AbstractCommandRequestValidator<Request>
        {
            [Inject] private ICommonLobbyFacade _facade;
            [Inject] private IGame _game;
            [Inject] private IPlatformNameManager _platformNameManager;

            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
            {
                if (_facade.StateType == LobbyStateType.Loading)
                {
                    return Fail();
                }
                
                // With no current map the result is null and nothing is forced; any entry for the
                // team blocks renaming, whatever its contents.
                var forcedName =
                    _facade.CurrentMap?.ForcedNames.FirstOrDefault(x => x.Team == request.TeamId);
                if (forcedName != null)
                {
                    return Fail();
                }

                // Rejects null, empty and whitespace-only names, for example "   " trims to "" and
                // fails.
                if (string.IsNullOrEmpty(request.Name) || string.IsNullOrEmpty(request.Name.Trim()))
                {
                    return Fail();
                }

                var teamLobbyState = _facade.GetTeamState(request.TeamId);

                // The current name comes from the platform name manager for this team state, not
                // directly from StoredName.
                var currentName = _platformNameManager.GetName(teamLobbyState);

                
                // Only the request side is trimmed, so "Ann " fails against a current name "Ann".
                if (currentName == request.Name.Trim())
                {
                    return Fail();
                }
                
                // Human teams return inside this block in every case: success only for the owning
                // client whose team is not ready.
                if (teamLobbyState.AiMode == AiMode.Off)
                {
                    if (_facade.GetClientForTeam(request.TeamId) != clientID)
                    {
                        return Fail();
                    }
                    
                    if (!teamLobbyState.IsReadyToStart)
                    {
                        return Succeed();
                    }
                    
                    return Fail();
                }
                
                if (_game.isOnline && teamLobbyState.AiMode == AiMode.Off)
                {
                    return Fail();
                }
                
                // AI teams need the host, and they succeed only while the local player is not
                // ready.
                if (!_facade.IsHosting)
                {
                    return Fail();
                }
                
                if (!_facade.LocalIsReady)
                {
                    return Succeed();
                }
                
                return Fail();
            }
        }

        public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
        {
            protected override void Build(Request request, int clientID)
            {
                Add(new Response(request.TeamId, request.Name));
            }
        }

        public class Response : ICommandResponse
        {
            public int TeamId;
            public string Name;

            public Response(int teamId, string name)
            {
                TeamId = teamId;
                Name = name;
            }
        }

        public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
        {
            [Inject] private ICommonLobbyFacade _facade;

            protected override void Execute(Response response, ExecutorInfo info)
            {
                // Stores the name as sent; trimming in the validator is only for comparison, so
                // surrounding spaces are kept.
                _facade.GetTeamState(response.TeamId).StoredName = response.Name;
            }
        }
    }
}
