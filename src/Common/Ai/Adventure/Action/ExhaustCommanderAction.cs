/*
 * Pooled AI action that marks a commander as exhausted. Execute adds a
 * CommanderExhaustedBlackboardObject for the commander to the Blackboard and sends no game
 * command. The action is always executable.
 */
using SongsOfConquest.Common.Gamestate;
using Fennelia.Utilities; //  For Async type
using Fennelia.UtilityAI.Blackboard;

namespace SongsOfConquest.Common.Ai.Adventure.Action
{
    public class ExhaustCommanderAction : AbstractPoolableAdventureAction, IReinitializable<ICommanderState>
    {
        private ICommanderState _commander;

        public override int InitialPoolCount => 1;

        public override bool CanExecute => true;

        public void Reinitialize(ICommanderState commander)
        {
            _commander = commander;
        }

        public override void Reset()
        {
            _commander = null;
        }

        public override Async Execute()
        {
            // Each call adds a new object, so running Execute twice adds two.
            Blackboard.AddObject(new CommanderExhaustedBlackboardObject(_commander));
            return Async.MakePrecompleted();
        }
    }
}
