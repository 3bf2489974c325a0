/*
 * Turns map entity trigger events into AI trigger-state command requests. Initialize subscribes to
 * OnTrigger and Dispose unsubscribes. Configure stores the blackboard.
 */
using System;
using Fennelia.Networking.Commands;
using Fennelia.UtilityAI.Blackboard;
using SongsOfConquest.Common.Ai.Adventure.Commands;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Server;
using Zenject;

namespace SongsOfConquest.Common.Ai
{
    public class AiTriggerKnowledgeSource : IKnowledgeSource, IDisposable, IInitializable
    {
        [Inject] private IComponentTriggerEvents _triggerEvents;

        [Inject] private ICommandProcessor _commandProcessor;
        
        public bool IsEnabled { get; } = true;

        [Inject] public AiTriggerKnowledgeSource()
        {
        }
        
        private IBlackboard _blackboard;

        public void Configure(IBlackboard blackboard)
        {
            _blackboard = blackboard;
        }
        
        private void HandleMapEntityTrigger(ITriggerPayload payload)
        {
            // Payloads with a null or empty trigger id are ignored. Every other payload sends one
            // request carrying the trigger id and the interactor id.
            if (!string.IsNullOrEmpty(payload.TriggerId))
            {
                _commandProcessor.SendRequest(new AiAddTriggerStateCommand.Request(payload.TriggerId, payload.InteractorId));
            }
        }

        public void Initialize()
        {
            _triggerEvents.OnTrigger += HandleMapEntityTrigger;
        }

        public void Dispose()
        {
            _triggerEvents.OnTrigger -= HandleMapEntityTrigger;
        }
    }
}
