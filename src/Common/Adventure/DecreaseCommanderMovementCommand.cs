/*
 * Spends a commander's movement by adding an amount to its MovesTaken. The validator rejects
 * non-positive amounts and unknown commanders for every request. It lets server-created requests
 * through. Other requests need a client that may take its turn now and that belongs to the
 * commander's team. The builder copies the values unchanged into a Response with SpecialTiming,
 * and the executor applies them.
 */
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using SongsOfConquest.Common.Gamestate;
using Zenject;

namespace SongsOfConquest.Common.Adventure
{
    public class DecreaseCommanderMovementCommand : ICommandContainer
    {
        public class Request : IDebuggableCommandRequest
        {
            public int CommanderId;
            public float MovementToDecrease;

            /// <summary>
            /// The constructor stores both values as given. Range checks happen only in the
            /// validator.
            /// </summary>
            public Request(int commanderId, float movementToDecrease)
            {
                CommanderId = commanderId;
                MovementToDecrease = movementToDecrease;
            }

            /// <summary>
            /// Produces text such as "CommanderId: 5. MovementToDecrease: 2.5." for debug output.
            /// </summary>
            public string GetDebugInfo()
            {
                return $"{nameof(CommanderId)}: {CommanderId}. {nameof(MovementToDecrease)}: {MovementToDecrease}.";
            }
        }

        public class RequestValidator : AbstractCommandRequestValidator<Request>
        {
            [Inject]
            ICommonAdventureFacade _adventureFacade;

            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
            {
                // Zero and negative amounts fail, so this command can only increase MovesTaken.
                if(request.MovementToDecrease <= 0f)
                {
                    return Fail();
                }

                // These checks come before the server shortcut, so server-created requests must
                // also name an existing commander.
                ICommanderState commander = _adventureFacade.Commanders.Get(request.CommanderId);
                if(commander == null)
                {
                    return Fail();
                }

                // Server-created requests skip the turn and team ownership checks.
                if(info.isServerCreatedRequest)
                {
                    return Succeed();
                }

                // A client may only spend movement while it is allowed to make a turn.
                if (_adventureFacade.Teams.IsClientAllowedToMakeTurn(clientID) == false)
                {
                    return Fail();
                }

                // The client must be a member of the team that owns the commander.
                if (_adventureFacade.Teams.GetContainsClient(commander.TeamId, clientID) == false)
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
                Add(new Response(request.CommanderId, request.MovementToDecrease), ResponseProcessType.SpecialTiming);
            }
        }

        public class Response : IDebuggableCommandResponse
        {
            public int CommanderId;
            public float MovementToDecrease;

            public Response(int commanderId, float movementToDecrease)
            {
                CommanderId = commanderId;
                MovementToDecrease = movementToDecrease;
            }

            /// <summary>
            /// Same format as the request's debug text, so a request and its response can be
            /// matched in logs.
            /// </summary>
            public string GetDebugInfo()
            {
                return $"{nameof(CommanderId)}: {CommanderId}. {nameof(MovementToDecrease)}: {MovementToDecrease}.";
            }
        }

        public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
        {
            [Inject]
            ICommonAdventureFacade _commonAdventureFacade;

            protected override void Execute(Response response, ExecutorInfo info)
            {
                // Movement is spent by raising MovesTaken, not by lowering a remaining value. For
                // example, 3 plus 2.5 gives 5.5, with no upper clamp here.
                _commonAdventureFacade.Commanders.Get(response.CommanderId).MovesTaken += response.MovementToDecrease;
            }
        }
    }
}
