/*
 * Builds and reorders the battle's turn queue on the server. Both public methods write their
 * result through SetCurrent, which stores the queue on the battle state and updates CurrentTroopId
 * to match.
 */
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Battle.Facade;
using System;
using SongsOfConquest.Common.Bacterias;
using System.Collections.Generic;
using System.Linq;

namespace SongsOfConquest.Server.Battle.Facade
{
    public class ServerBattleQueueFacade : CommonBattleQueueFacade, IServerBattleQueueFacade
    {
        private IBattleState _battleState;

        public ServerBattleQueueFacade(IBattleState battleState) : base(battleState)
        {
            if (battleState == null)
                throw new ArgumentNullException(nameof(battleState));

            _battleState = battleState;
        }

        public void SetupInitialUnsortedQueue(IServerBattleFacade facade)
        {
            // Each troop is queued twice, first with 0 and then with 1 as the second argument, in
            // troop order. For troops A and B the result is A0, B0, A1, B1.
            var sorted = facade.Troops.All.Select(t => BattleQueueUtilities.CreateQueuedTroop(t.Id, 0, t.Position)).ToList();
            sorted.AddRange(facade.Troops.All.Select(t => BattleQueueUtilities.CreateQueuedTroop(t.Id, 1, t.Position)));
            SetCurrent(sorted);
        }

        public void SortOnInitiative(IServerBattleFacade facade, IBacteriaLookup bacteriaLookup, int currentRound, int lastEndTurnRound)
        {
            // The sort works from the queue currently stored on the battle state, not from the
            // troop list.
            var sorted = BattleQueueUtilities.InitiativeSort(facade, _battleState.Queue, bacteriaLookup, currentRound, lastEndTurnRound);
            SetCurrent(sorted);
        }

        private void SetCurrent(IList<QueuedTroop> queue)
        {
            _battleState.Queue = queue;
            // An empty queue sets CurrentTroopId to -1; otherwise the first entry's id becomes
            // current.
            _battleState.CurrentTroopId = queue.Count == 0 ? -1 : queue[0].Id;
        }
    }
}
