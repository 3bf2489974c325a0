/*
 * Pooled AI action that makes one commander attack another and fight rather than flee.
 * Reinitialize sets the attacker and the defender. CanExecute rejects a dead defender or one on a
 * partnered team, and Execute sends one Attack command with Fight handling and completes at once.
 */
namespace SongsOfConquest.Common.Ai.Adventure.Action
{
    using Zenject;
    using Gamestate;
    using Fennelia.Utilities; //  For Async type
    using UnityEngine;          //  For Debug logging
    using SongsOfConquest.Common.Adventure;

    public class CommanderAttackAction : AbstractPoolableAdventureAction, IReinitializable<ICommanderState, ICommanderState>
    {
        private ICommonAdventureFacade _adventureFacade;
        private ICommanderState _attackingCommander;
        private ICommanderState _defendingCommander;

        public override int InitialPoolCount => 8;

        public CommanderAttackAction(ICommonAdventureFacade adventureFacade)
        {
            _adventureFacade = adventureFacade;
        }

        public void Reinitialize(ICommanderState attackingCommander, ICommanderState defendingCommander)
        {
            _attackingCommander = attackingCommander;
            _defendingCommander = defendingCommander;
        }

        /// <summary>
        /// Both checks read live state. If the defender dies or its team becomes a partner after
        /// Reinitialize, the action stops being executable without being set up again.
        /// </summary>
        public override bool CanExecute => _defendingCommander.IsAlive && !_adventureFacade.Teams.IsInPartnership(_attackingCommander.TeamId, _defendingCommander.TeamId);

        public override Async Execute()
        {
            _adventureFacade.Commands.Attack(_attackingCommander.Id, _defendingCommander.Id, AttackCommanderCommand.FightOrFlightHandling.Fight);
            return Async.MakePrecompleted();
        }

        public override void Reset()
        {
            base.Reset();
            _attackingCommander = null;
            _defendingCommander = null;
        }
    }
}
