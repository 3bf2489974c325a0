/*
 * Queues an AI request that changes one commander's mood by a given amount. The AI pool fills the
 * action through Reinitialize. Execute then sends a single request through the injected command
 * processor and does not wait for any reply.
 */
using Fennelia.Networking.Commands;
using Fennelia.UtilityAI;
using Fennelia.Utilities;
using SongsOfConquest.Common.Ai.Adventure.Commands;
using SongsOfConquest.Common.Gamestate;
using Zenject;

namespace SongsOfConquest.Common.Ai.Adventure.Action
{
    public class CommanderMoodChangeAction : AbstractPoolableAdventureAction, IReinitializable<ICommanderState, AiCommanderMood, AiAlterCommanderMoodCommand.AlterType, float>
    {
        [Inject] private ICommandProcessor _commandProcessor;
        
        private ICommanderState _commander;
        private AiCommanderMood _mood;
        private AiAlterCommanderMoodCommand.AlterType _type;
        private float _value;

        /// <summary>
        /// Always true, so whether a mood change is worthwhile is decided by whatever scored this
        /// action, not by the action itself.
        /// </summary>
        public override bool CanExecute { get; } = true;
        
        public override Async Execute()
        {
            // Need to send command to server to do this, and every player receives
            _commandProcessor.SendRequest(new AiAlterCommanderMoodCommand.Request() {CommanderId = _commander.Id, Mood = _mood, AlterType = _type, Value = _value});

            // The returned Async is already complete as soon as the request is sent, so callers do
            // not wait for the server to apply the mood change.
            return Async.MakePrecompleted();
        }
        
        /// <summary>
        /// Clears only the commander and the value; mood and type keep their old values until the
        /// next Reinitialize overwrites all four fields.
        /// </summary>
        public override void Reset()
        {
            _commander = null;
            _value = 0;
        }

        public void Reinitialize(ICommanderState commander, AiCommanderMood mood, AiAlterCommanderMoodCommand.AlterType type, float value)
        {
            _commander = commander;
            _mood = mood;
            _type = type;
            _value = value;
        }
    }
}
