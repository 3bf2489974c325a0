/*
 * Sets or adds to one mood value of an AI commander, using the same request, validate, build and
 * execute steps as the budget commands. A server-created Request is validated, copied into a
 * broadcast Response, and applied to the commander's current mood. Only the validator checks that
 * the commander has AI state; the executor reads commander.Ai without checking it again.
 */
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using SongsOfConquest.Common.Gamestate;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Ai.Adventure.Commands
{
    public class AiAlterCommanderMoodCommand : ICommandContainer
    {
        public const byte NoAiStateToModulate = 1;
        
        public enum AlterType
        {
            Set,
            Add
        }
        
        /// <summary>
        /// Request has no constructor, so callers fill it with an object initializer, and any field
        /// left out keeps its default (0 or the first enum member).
        /// </summary>
        public class Request : ICommandRequest
        {
            public int CommanderId;
            public AiCommanderMood Mood;
            public AlterType AlterType;
            public float Value;
        }
        
        public class RequestValidator : AbstractCommandRequestValidator<Request>
        {
            [Inject] private ICommonAdventureFacade _adventureFacade;
            
            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
            {
                if (!info.isServerCreatedRequest)
                {
                    return Fail();
                }

                var commander = _adventureFacade.Commanders.Get(request.CommanderId);
                // A commander without AI state is rejected here with a logged error and
                // NoAiStateToModulate, which protects the executor's later use of commander.Ai.
                if (commander.Ai == null)
                {
                    UnityEngine.Debug.LogError($"Tried to modulate AI state of wielder {request.CommanderId} but there is no state to modulate");
                    return Fail(NoAiStateToModulate);
                }
                
                return Succeed();
            }
        }
        
        public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
        {
            protected override void Build(Request request, int clientID)
            {
                // The response fields use different names from the request fields, so Mood is
                // carried as behavior and the other values keep their meaning under lower-case
                // names.
                Add(new Response()
                {
                    commanderId = request.CommanderId,
                    behavior = request.Mood,
                    alterType = request.AlterType,
                    value = request.Value
                }, ResponseProcessType.Broadcast, clientID);
            }
        }
        
        public class Response : ICommandResponse
        {
            public int commanderId;
            public AiCommanderMood behavior;
            public AlterType alterType;
            public float value;
        }

        public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
        {
            [Inject] private ICommonAdventureFacade _adventureFacade;
            
            protected override void Execute(Response response, ExecutorInfo info)
            {
                var commander = _adventureFacade.Commanders.Get(response.commanderId);
                // An alterType other than Set or Add matches no case and changes nothing, whereas
                // the budget command throws in that case.
                switch (response.alterType)
                {
                    case AlterType.Set:
                        commander.Ai.Mood.CurrentMood.SetValue(response.behavior, response.value);
                        break;
                    // Add reads the current value, sums it and writes it back through SetValue;
                    // for example, 0.5 plus a value of 0.25 becomes 0.75. No clamping happens in
                    // this method.
                    case AlterType.Add:
                        var currentValue = commander.Ai.Mood.CurrentMood.GetValue(response.behavior);
                        currentValue += response.value;
                        commander.Ai.Mood.CurrentMood.SetValue(response.behavior, currentValue);
                        break;
                }
            }
        }
    }
}
