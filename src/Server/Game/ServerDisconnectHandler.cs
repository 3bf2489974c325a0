/*
 * Reacts to a client disconnecting from the network server by collecting the teams that have no
 * connected client and passing them, with the client id, to the command processor in one server
 * request. Initialize subscribes to onClientDisconnected and Dispose unsubscribes.
 */
using System;
using System.Linq;
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Ai;
using SongsOfConquest.Server.Gamestate;
using Zenject;

namespace SongsOfConquest.Server.Game
{
    public class ServerDisconnectHandler : IInitializable, IDisposable
    {
        private IGame _game;
        private IServerAdventureFacade _adventureFacade;
        private IServerCommandProcessor _commandProcessor;
        private INetworkServer _server;

        [Inject]
        public ServerDisconnectHandler(IGame game, IServerAdventureFacade adventureFacade, INetworkServer server, IServerCommandProcessor commandProcessor)
        {
            _game = game;
            _adventureFacade = adventureFacade;
            _server = server;
            _commandProcessor = commandProcessor;
        }
        
        public void Initialize()
        {
            _server.onClientDisconnected += HandleClientDisconnected;
        }

        public void Dispose()
        {
            if(_server != null)
                _server.onClientDisconnected -= HandleClientDisconnected;
        }
        
        private void HandleClientDisconnected(int clientId)
        {
            // Selects every team with no client whose adventure state exists, is not neutral and
            // has AI mode Off; the filter does not use clientId, so teams that lost their client
            // earlier are included again.
            var teamIds = _game.server.Teams.All
                .Where(x => 
                {
                    var isValidTeam = x.HasClient == false; 
                    var state = _adventureFacade.Teams.Get(x.TeamID);
                    return isValidTeam && state != null && !state.GetIsNeutral() && state.AiMode == AiMode.Off;
                })
                .Select(x => x.TeamID)
                .ToList();

            // No request is sent when no team matches.
            if (teamIds.Count > 0)
                _commandProcessor.ProcessServerRequest(new OnClientDisconnectedCommand.Request(clientId, teamIds.ToList()));
        }
    }
}
