/*
 * Changes the internal state of one commander through the command pipeline. The validator requires
 * the commander to exist and the state to actually change, and it accepts only server-created
 * requests. The builder stores the commander's current state as PreviousState alongside the new
 * one. The executor writes the new state after network synchronization. Request and Response both
 * list their fields through GetDebugInfo.
 */
using Fennelia.Networking;
using Zenject;
using Fennelia.Networking.Commands;
using ICommandRequest = Fennelia.Networking.ICommandRequest;
using ICommandResponse = Fennelia.Networking.ICommandResponse;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Commander;

namespace SongsOfConquest.Common.Adventure
{
    public class ChangeCommanderInternalStateCommand : ICommandContainer
    {
        public class Request : IDebuggableCommandRequest
        {
            public int CommanderId;
            public CommanderInternalState InternalState;

            public Request(int commanderId, CommanderInternalState internalState)
            {
                CommanderId = commanderId;
                InternalState = internalState;
            }

            public string GetDebugInfo()
            {
                return $"CommanderId: {CommanderId}. InternalState: {InternalState}.";
            }
        }

        public class RequestValidator : AbstractCommandRequestValidator<Request>
        {
            [Inject] private ICommonAdventureFacade _adventureFacade;

            /// <summary>
            /// A missing commander, or a request for the state the commander already has, fails.
            /// Any other request passes only when info.isServerCreatedRequest is true.
            /// </summary>
            protected override ValidationResult Validate(
                Request request, 
                int clientID, 
                ValidationInfo info)
            {
                var state = _adventureFacade.Commanders.Get(request.CommanderId);
                if (state == null || state.InternalState == request.InternalState)
                    return Fail();

                return new ValidationResult(info.isServerCreatedRequest);
            }
        }

        public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
        {
            [Inject] private ICommonAdventureFacade _adventureFacade;
            
            protected override void Build(
                Request request, 
                int clientID)
            {
                // PreviousState is read here, before the executor applies the change, so it holds
                // the commander's state at build time. The response is processed after network
                // synchronization.
                Add(
                    new Response(request.CommanderId, request.InternalState,
                        _adventureFacade.Commanders.Get(request.CommanderId).InternalState),
                    ResponseProcessType.AfterNetworkSynchronized);
            }
        }

        public class Response : IDebuggableCommandResponse
        {
            public int CommanderId;
            public CommanderInternalState InternalState;
            public CommanderInternalState PreviousState;

            public Response(int commanderId, CommanderInternalState internalState, CommanderInternalState previousState)
            {
                CommanderId = commanderId;
                InternalState = internalState;
                PreviousState = previousState;
            }
            
            public string GetDebugInfo()
            {
                return $"CommanderId: {CommanderId}. InternalState: {InternalState}. PreviousState: {PreviousState}.";
            }
        }

        public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
        {
            [Inject] private ICommonAdventureFacade _adventureFacade;
            
            protected override void Execute(Response response, ExecutorInfo info)
            {
                // Only the new state is written. PreviousState is not used here.
                _adventureFacade.Commanders.SetCommanderInternalState(response.CommanderId, response.InternalState);
            }
        }
    }
}
