/*
 * Ends an adventure game. The validator accepts only a server-created request, and only while the
 * game is marked as started. The builder emits one empty response. The executor clears the started
 * flag on every side that runs it, but raises the game-ended event only where it runs as server.
 */
using Analytics.Events;
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using SongsOfConquest.Common.Gamestate;
using Zenject;
using AdventureFacade = SongsOfConquest.Common.Gamestate.ICommonAdventureFacade;

namespace SongsOfConquest.Common.Adventure
{
    public class AdventureGameOverCommand : ICommandContainer
    {
        public class Request : ICommandRequest
        {
            public Request()
            {
            }
        }

        public class RequestValidator : AbstractCommandRequestValidator<Request>
        {
            [Inject] private AdventureFacade _facade;

            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
            {
                // The executor clears IsGameStarted, so any game-over request that arrives after
                // one has run fails here.
                if (!info.isServerCreatedRequest || !_facade.IsGameStarted)
                {
                    return Fail();
                }
                
                return Succeed();
            }
        }

        public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
        {
            protected override void Build(Request request, int clientID)
            {
                Add(new Response());
            }
        }

        public class Response : ICommandResponse
        {
            public Response()
            {
            }
        }

        public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
        {
            [Inject] private AdventureFacade _facade;
            [Inject] private IGame           _game;
            [Inject] private IGameEvents     _gameEvents;

            protected override void Execute(Response response, ExecutorInfo info)
            {
                _facade.IsGameStarted = false;

                // Clients still clear the flag above; only the server reports the end through the
                // game events.
                if (info.isServer)
                    _gameEvents.Ended(_game, _facade);
            }
        }
    }
}
