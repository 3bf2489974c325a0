/*
 * Plans and performs an AI troop rebalance that moves troops from a source, either a commander or
 * a map entity, to a receiving commander. Either Reinitialize overload stores the pair, then asks
 * ArmyRecruitmentDecisionInput for a decision, takes a swap action and a top-up transfer action
 * from the AI pool and records whether the decision lists any troops to move. CanExecute is true
 * if any of those three has work. Execute runs the swap, then the top-up transfer, then mass-moves
 * the source's troops to the receiver and auto-merges both sides.
 */
namespace SongsOfConquest.Common.Ai.Adventure.Action
{
    using Zenject;
    using Gamestate;
    using Fennelia.Utilities; //  For Async type
    using Entities;

    public class BalanceTroopsToReceiverAdvantageAction : AbstractPoolableAdventureAction, IReinitializable<ICommanderState, ICommanderState>,
                                                          IReinitializable<IMapEntity, ICommanderState>
    {
        [Inject] private IAiPool _aiPool;
        [Inject] private ArmyRecruitmentDecisionInput _armyRecruitmentDecisionInput;
        [Inject] ICommonAdventureFacade _adventureFacade;

        /// <summary>
        /// Only one source is used at a time: _commanderToTakeFrom for a commander source,
        /// otherwise _mapEntityToTakeFrom. TakeFromCommander tells them apart by whether
        /// _commanderToTakeFrom is null.
        /// </summary>
        private ICommanderState _commanderToTakeFrom;
        private ICommanderState _commanderToGiveTo;
        private IMapEntity _mapEntityToTakeFrom;

        /// <summary>
        /// Both sub-actions are taken from the pool in PopulateTroopData. They must be set before
        /// CanExecute or Execute is read, since those members use them without null checks.
        /// </summary>
        private AiSwapTroopsAction _swapAction;
        private AiTransferTopUpTroopsAction _transferTopUpTransferAction;

        /// <summary>
        /// Set by PopulateTroopsToMove. It is true when the decision's TroopsToMove yields at least
        /// one entry.
        /// </summary>
        private bool _hasTroopsToMove = false;

        public override bool CanExecute
        {
            get { return _hasTroopsToMove || _swapAction.CanExecute || _transferTopUpTransferAction.CanExecute; }
        }

        public void Reinitialize(ICommanderState commanderToTakeFrom, ICommanderState commanderToGiveTo)
        {
            _commanderToTakeFrom = commanderToTakeFrom;
            _commanderToGiveTo = commanderToGiveTo;
            PopulateTroopData();
        }

        /// <summary>
        /// This overload leaves _commanderToTakeFrom as it is, so it relies on Reset having cleared
        /// it. If that field were still set, TakeFromCommander would report a commander source.
        /// </summary>
        public void Reinitialize(IMapEntity entityToTakeFrom, ICommanderState commanderToGiveTo)
        {
            _mapEntityToTakeFrom = entityToTakeFrom;
            _commanderToGiveTo = commanderToGiveTo;
            PopulateTroopData();
        }

        /// <summary>
        /// Each step calls GetRecruitmentData on its own, so one Reinitialize requests the decision
        /// three times for the same receiver and source.
        /// </summary>
        private void PopulateTroopData() {
            PopulateTroopsToMove();
            PopulateTroopsToSwap();
            PopulateTroopsToTopUpThroughTransfer();
        }

        /// <summary>
        /// Clearing the source here lets the next Reinitialize through the map-entity overload be
        /// treated as a map-entity source.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            _hasTroopsToMove = false;
            _commanderToTakeFrom = null;
            _mapEntityToTakeFrom = null;
            _commanderToGiveTo = null;
            _swapAction = null;
            _transferTopUpTransferAction = null;
        }

        public override Async Execute()
        {
            // The swap and the top-up run before the mass move below, so the mass move acts on
            // whatever remains at the source after them.
            if (_swapAction.CanExecute) {
                _swapAction.Execute();
            }

            if (_transferTopUpTransferAction.CanExecute) {
                _transferTopUpTransferAction.Execute();
            }

            //  Move remaining troops
            _adventureFacade.Commands.MassMoveTroops(
                GetTakeFromType(),      
                GetTakeFromParentId(),
                TroopParentType.Commander,
                _commanderToGiveTo.Id);

            // After the mass move, stacks are merged on the receiver first and then on the source.
            // The source uses the same id and type pair that GetTakeFromParentId and
            // GetTakeFromType gave the move.
            _adventureFacade.Commands.AutoMergeTroops(_commanderToGiveTo.Id, TroopParentType.Commander);
            _adventureFacade.Commands.AutoMergeTroops(GetTakeFromParentId(), GetTakeFromType());

            return Async.MakePrecompleted();
        }

        /// <summary>
        /// With a commander source this returns the commander's id, otherwise the map entity's id,
        /// which always matches the type from GetTakeFromType.
        /// </summary>
        private int GetTakeFromParentId() {
            if (TakeFromCommander()) {
                return _commanderToTakeFrom.Id;
            }
            else {
                return _mapEntityToTakeFrom.Id;
            }
        }

        private TroopParentType GetTakeFromType() {
            if (TakeFromCommander()) {
                return TroopParentType.Commander;
            }
            else {
                return TroopParentType.MapEntity;
            }
        }

        /// <summary>
        /// The receiver is always the first argument and the source the second. The overload is
        /// chosen by the kind of source.
        /// </summary>
        private ArmyRecruitmentDecisionInput.Data GetRecruitmentData()
        {
            if (TakeFromCommander())
            {
                return _armyRecruitmentDecisionInput.Get(_commanderToGiveTo, _commanderToTakeFrom);
            }
            else
            {
                return _armyRecruitmentDecisionInput.Get(_commanderToGiveTo, _mapEntityToTakeFrom);
            }
        }

        /* Populate troops to swap based on ArmyRecruitmentDecisionInput's data output */
        private void PopulateTroopsToSwap() {
            // Both lists come from the decision's TroopsToSwap. They are passed to the swap action
            // in the order swap-in, then swap-out.
            var decision = GetRecruitmentData();
            var swapOutTroops = decision.TroopsToSwap.TroopToSwapOut;
            var swapInTroops = decision.TroopsToSwap.TroopToSwapIn;

            _swapAction = _aiPool.Action.Take<AiSwapTroopsAction>();

            if (TakeFromCommander())
            {
                _swapAction.Reinitialize(_commanderToTakeFrom, _commanderToGiveTo, swapInTroops, swapOutTroops);
            }
            else
            {
                _swapAction.Reinitialize(_mapEntityToTakeFrom, _commanderToGiveTo, swapInTroops, swapOutTroops);
            }
        }

        private void PopulateTroopsToMove() {
            var decision = GetRecruitmentData();
            
            bool collectionNotEmpty = false;
            // This only tests whether TroopsToMove yields anything. The loop stops at the first
            // element rather than counting the whole enumerable.
            foreach (var troopState in decision.TroopsToMove) {
                collectionNotEmpty = true;
                break;
            }

            _hasTroopsToMove = collectionNotEmpty;
        }

        private void PopulateTroopsToTopUpThroughTransfer() {
            var decision = GetRecruitmentData();

            _transferTopUpTransferAction = _aiPool.Action.Take<AiTransferTopUpTroopsAction>();
            _transferTopUpTransferAction.Reinitialize(decision.TroopsToTopUpThroughTransfer);
        }

        private bool TakeFromCommander() {
            return _commanderToTakeFrom != null;
        }
    }
}
