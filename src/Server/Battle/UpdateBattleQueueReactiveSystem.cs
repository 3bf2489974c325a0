/*
 * Re-sorts the battle queue by initiative when, in an active battle, a bacteria modifier change
 * touches troop initiative. _shouldResetCurrentTroopId is set by any response that arrives while
 * no battle is active and cleared by a StartBattleCommand response. While it is set, the whole
 * queue is sorted and sent with true as the last argument. Otherwise
 * InitiativeSortWithoutCurrentTroop is used and false is sent. Both branches pass the response's
 * current round and last end-turn round to the sort.
 */
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Battle.Bacterias;
using SongsOfConquest.Server.ServerSystem;
using System;
using Zenject;
using SongsOfConquest.Common.Bacterias;
using System.Linq;
using System.Collections.Generic;

namespace SongsOfConquest.Server.Battle
{
    public class UpdateBattleQueueReactiveSystem : AbstractReactiveSystem
    {
        private IServerCommandProcessor _commandProcessor;
        private IServerBattleFacade _battleFacade;
        /// <summary>
        /// Field injection: the container sets this after construction, so it is not available
        /// inside the constructor.
        /// </summary>
        [Inject] private IBacteriaLookup _bacteriaLookup;
        private bool _shouldResetCurrentTroopId = true;

        public UpdateBattleQueueReactiveSystem(
            IServerCommandProcessor commandProcessor,
            IServerBattleFacade battleFacade)
        {
            // A null dependency throws here instead of failing on the first response.
            _commandProcessor = commandProcessor ?? throw new ArgumentNullException(nameof(commandProcessor));
            _battleFacade = battleFacade ?? throw new ArgumentNullException(nameof(battleFacade));
        }

        public override void HandleResponseExecuted(ICommandResponse response)
        {
            if (!_battleFacade.IsBattleActive)
            {
                _shouldResetCurrentTroopId = true;
                return;
            }
            
            if (response is not StartBattleCommand.Response && response is not ChangeBattleBacteriaModifierCommand.Response)
            {
                return;
            }
            
            if (response is StartBattleCommand.Response)
                _shouldResetCurrentTroopId = false;
            
            if (response is not ChangeBattleBacteriaModifierCommand.Response response2)
            {
                return;
            }

            // True when at least one change in any change set has the TroopInitiative modifier
            // type. Changes of other types leave the queue as it is.
            bool didAnyModifierChange = response2.ChangeSets.Any(set =>
                set.Changes.Any(change => change.Modifier.Type == BacteriaModifierType.TroopInitiative));
            
            if (!didAnyModifierChange)
            {
                return;
            }
            
            if (_shouldResetCurrentTroopId)
            {
                List<QueuedTroop> sortedTroopQueue = BattleQueueUtilities.InitiativeSort(_battleFacade, _battleFacade.Queue.Copy(), 
                    _bacteriaLookup, response2.CurrentRound, response2.LastEndTurnRound);

                _commandProcessor.ProcessServerRequest(new UpdateBattleQueueCommand.Request(sortedTroopQueue, response2.CurrentRound, true));
            }
            else
            {
                _commandProcessor.ProcessServerRequest(new UpdateBattleQueueCommand.Request(
                    BattleQueueUtilities.InitiativeSortWithoutCurrentTroop(_battleFacade, _battleFacade.Queue.Copy(), _bacteriaLookup, 
                        response2.CurrentRound, response2.LastEndTurnRound), response2.CurrentRound, false));
            }
        }
    }
}
