/*
 * Exposes the battle's turn queue, held in IBattleState.Queue, as an indexed list with round-aware
 * queries. Every member reads or writes the shared battle state at call time, so results reflect
 * whatever list the state holds at that moment. The queue is ordered by play, and each QueuedTroop
 * carries a troop Id and a Round. Round and turn queries read only the front of the queue, while
 * lookups map queued Ids to the state's BattleTroops.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SongsOfConquest.Common.Battle.Facade
{
    public class CommonBattleQueueFacade : ICommonBattleQueueFacade
    {
        IBattleState _battleState;

        public CommonBattleQueueFacade(IBattleState battleState)
        {
            if (battleState == null)
            {
                throw new ArgumentNullException("battleState");
            }
            this._battleState = battleState;
        }

        public QueuedTroop this[int index] { get => _battleState.Queue[index]; set => _battleState.Queue[index] = value; }
        public int Count => _battleState.Queue.Count;

        /// <summary>
        /// Stores the given list itself as the queue, so the caller's list becomes the live queue.
        /// </summary>
        public void Replace(IList<QueuedTroop> queue)
        {
            _battleState.Queue = queue;
        }

        /// <summary>
        /// The new list holds the same entries, but adding or removing items from it leaves the
        /// live queue unchanged.
        /// </summary>
        public IList<QueuedTroop> Copy()
        {
            return new List<QueuedTroop>(_battleState.Queue);
        }

        /// <summary>
        /// Counts the entries at the front that share the first entry's Round and stops at the
        /// first mismatch; rounds [3,3,3,4,4] give 3.
        /// </summary>
        public int TurnsLeftInRound
        {
            get
            {
                if (this._battleState.Queue.Count == 0)
                {
                    return 0;
                }

                var round = this._battleState.Queue[0].Round;
                var turnsLeft = 0;

                for (int i = 0; i < this._battleState.Queue.Count; i++)
                {
                    if (this._battleState.Queue[i].Round != round)
                    {
                        break;
                    }

                    turnsLeft++;
                }

                return turnsLeft;
            }
        }

        /// <summary>
        /// Returns 0 on an empty queue, so 0 means either round 0 or no queue.
        /// </summary>
        public int CurrentRound
        {
            get
            {
                if (this._battleState.Queue.Count == 0)
                {
                    return 0;
                }

                return this._battleState.Queue[0].Round;
            }
        }

        public int CurrentTurn { get => this._battleState.CurrentTurn; set => this._battleState.CurrentTurn = value; }

        public int CurrentTroopId
        {
            get => this._battleState.CurrentTroopId;
            set => this._battleState.CurrentTroopId = value;
        }

        /// <summary>
        /// Single throws if a queued Id matches no battle troop or more than one.
        /// </summary>
        public IList<IBattleTroopState> GetQueueAsBattleStacks()
        {
            IList<IBattleTroopState> stacksInQueue = new List<IBattleTroopState>();
            for (int i = 0; i < Count; i++)
            {
                stacksInQueue.Add(_battleState.BattleTroops.Single(x => x.Id == this[i].Id));
            }
            return stacksInQueue;
        }

        /// <summary>
        /// Unlike TurnsLeftInRound, this filters the whole queue and does not stop at the first
        /// different round. An empty queue yields nothing, because Queue[0] is only read when there
        /// is an entry to test.
        /// </summary>
        public IEnumerable<IBattleTroopState> GetTroopsRemainingInRound()
        {
            return _battleState.Queue
                .Where(qt => qt.Round == _battleState.Queue[0].Round)
                .Select(qt => _battleState.BattleTroops.Single(bt => bt.Id == qt.Id));
        }

        public bool IsInRound(int battleTroopId, int roundNumber)
        {
            for (var i = 0; i < _battleState.Queue.Count; i++)
            {
                var queuedTroop = _battleState.Queue[i];

                if (queuedTroop.Id == battleTroopId && queuedTroop.Round == roundNumber)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns -1 when the entry is not in the queue.
        /// </summary>
        public int GetQueuePosition(QueuedTroop queuedTroop)
        {
            return _battleState.Queue.IndexOf(queuedTroop);
        }

        public int LastEndTurnRound { get => _battleState.CurrentEndTurnRound; set => _battleState.CurrentEndTurnRound = value; }
    }
}
