/*
 * Moves all troops from one commander to another. Reinitialize sets the two commanders and clears
 * IsDone. CanExecute asks the adventure facade's command layer whether this commander-to-commander
 * mass move is allowed. Execute issues the move and marks the action done.
 */
using JetBrains.Annotations;
using Fennelia.UtilityAI;
using Fennelia.Utilities;
using SongsOfConquest.Common.Gamestate;
using Zenject;

namespace SongsOfConquest.Common.Ai.Adventure.Action
{
    public class CommanderTradeTroopsAction : IAiAction, IReinitializable<ICommanderState, ICommanderState>
    {
        [Inject] private ICommonAdventureFacade _adventureFacade;
        
        private ICommanderState _commanderToTakeFrom;
        private ICommanderState _commanderToGiveTo;
        
        /// <summary>
        /// Reads both commander fields, so Reinitialize must run first or this throws on null.
        /// </summary>
        public bool CanExecute => _adventureFacade.Commands.CanMassMoveTroops(TroopParentType.Commander, _commanderToTakeFrom.Id, TroopParentType.Commander, _commanderToGiveTo.Id);
        
        public bool IsDone { get; private set; }

        public void Reinitialize(ICommanderState commanderToTakeFrom, ICommanderState commanderToGiveTo)
        {
            IsDone = false;
            _commanderToTakeFrom = commanderToTakeFrom;
            _commanderToGiveTo = commanderToGiveTo;
        }

        public Async Execute()
        {
            _adventureFacade.Commands.MassMoveTroops(TroopParentType.Commander, _commanderToTakeFrom.Id, TroopParentType.Commander, _commanderToGiveTo.Id);
            // Set right after the command is issued, not after it is confirmed, because the
            // returned Async is already complete.
            IsDone = true;
            return Async.MakePrecompleted();
        }
    }
}
