/*
 * Pooled AI action that accepts a hostile commander's offer to join. Execute sends an Attack
 * command from the commander to the hostile with AcceptJoin handling instead of Fight, then
 * completes at once.
 */
namespace SongsOfConquest.Common.Ai.Adventure.Action
{
    using Zenject;
    using Gamestate;
    using Fennelia.Utilities; //  For Async type
    using UnityEngine;          //  For Debug logging
    using SongsOfConquest.Common.Adventure;

    public class CommanderHandleHostileJoinAction : AbstractPoolableAdventureAction, IReinitializable<ICommanderState, ICommanderState>
    {
        private ICommonAdventureFacade _adventureFacade;
        private ICommanderState _commander;
        private ICommanderState _hostileThatWillJoin;

        public override int InitialPoolCount => 2;

        /// <summary>
        /// This is always true. Unlike CommanderAttackAction, there is no alive check and no
        /// partnership check here.
        /// </summary>
        public override bool CanExecute => true;

        public CommanderHandleHostileJoinAction(ICommonAdventureFacade adventureFacade)
        {
            _adventureFacade = adventureFacade;
        }

        public void Reinitialize(ICommanderState commander, ICommanderState hostileThatWillJoin)
        {
            _commander = commander;
            _hostileThatWillJoin = hostileThatWillJoin;
        }

        public override Async Execute()
        {
            _adventureFacade.Commands.Attack(_commander.Id, _hostileThatWillJoin.Id, AttackCommanderCommand.FightOrFlightHandling.AcceptJoin);
            return Async.MakePrecompleted();
        }

        public override void Reset()
        {
            base.Reset();
            _commander = null;
            _hostileThatWillJoin = null;
        }
    }
}
