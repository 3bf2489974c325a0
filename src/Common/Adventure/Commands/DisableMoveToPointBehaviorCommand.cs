/*
 * Records that a commander has reached a move-to-point position. The validator fails with
 * CouldNotFindCommander when the id resolves to no commander, and otherwise requires a
 * server-created request validated on the server. The builder echoes commander id and position
 * into a response for the listen server and local client. The executor adds the position to the
 * commander's AI collection of reached move-to-point positions.
 */
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using SongsOfConquest.Common.Gamestate;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Adventure.Commands
{
    public class DisableMoveToPointBehaviorCommand : ICommandContainer
    {
        /// <summary>
        /// Failure code for a commander id that the common facade resolves to null.
        /// </summary>
        public const byte CouldNotFindCommander = 1;
        
        public class Request : ICommandRequest
        {
            public int CommanderId;
            public Vector2Int Position;
            
            public Request(int commanderId, Vector2Int position)
            {
                CommanderId = commanderId;
                Position = position;
            }
        }

        public class RequestValidator : AbstractCommandRequestValidator<Request>
        {
            [Inject] private ICommonAdventureFacade _adventureFacade;
            
            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
            {
                ICommanderState wielderState = _adventureFacade.Commanders.Get(request.CommanderId);

                // Checked before the origin test, so an unknown commander yields this code even
                // for a request that would also fail the origin test.
                if (wielderState == null)
                {
                    return Fail(CouldNotFindCommander);
                }
                
                return new ValidationResult(info.isValidatingOnServer && info.isServerCreatedRequest);
            }
        }
        
        public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
        {
            protected override void Build(Request request, int clientID)
            {
                Add(new Response(request.CommanderId, request.Position), ResponseProcessType.ListenServerAndLocalClient);
            }
        }
        
        public class Response : ICommandResponse
        {
            public int CommanderId;
            public Vector2Int Position;
            
            public Response(int commanderId, Vector2Int position)
            {
                CommanderId = commanderId;
                Position = position;
            }
        }
        
        public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
        {
            [Inject] private ICommonAdventureFacade _adventureFacade;
            
            protected override void Execute(Response response, ExecutorInfo info)
            {
                // Looks the commander up again by id, relying on validation having already
                // resolved it; the Vector2Int position is stored as given.
                _adventureFacade.Commanders.Get(response.CommanderId).Ai.MoveToPointReachedPositions.Add(response.Position);
            }
        }
    }
}
