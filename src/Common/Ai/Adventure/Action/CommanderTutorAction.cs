/*
 * Pooled AI action in which one commander tutors another. CanExecute passes the pair to the
 * command layer's CanTutor, and Execute sends the Tutor command with the same argument order.
 */
namespace SongsOfConquest.Common.Ai.Adventure.Action
{
    using Zenject;
    using Gamestate;
    using Fennelia.Utilities; //  For Async type

    public class CommanderTutorAction : AbstractPoolableAdventureAction, IReinitializable<ICommanderState, ICommanderState>
    {
        [Inject] private ICommonAdventureFacade _adventureFacade;

        private ICommanderState _commander1;
        private ICommanderState _commander2;

        public override int InitialPoolCount => 3;

        /// <summary>
        /// Only the success flag of CanTutor's result is used. Anything else it returns is ignored.
        /// </summary>
        public override bool CanExecute => _adventureFacade.Commands.CanTutor(_commander1.Id, _commander2.Id).success;

        public void Reinitialize(ICommanderState commander1, ICommanderState commander2)
        {
            _commander1 = commander1;
            _commander2 = commander2;
        }

        public override Async Execute()
        {
            _adventureFacade.Commands.Tutor(_commander1.Id, _commander2.Id);
            return Async.MakePrecompleted();
        }

        public override void Reset()
        {
            base.Reset();
            _commander1 = null;
            _commander2 = null;
        }
    }
}
