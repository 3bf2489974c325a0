/*
 * Declares the battle turn queue: an indexable, countable list of QueuedTroop entries that can be
 * replaced wholesale, copied or read as troop states, plus the current round, turn and troop id.
 * CurrentTurn, CurrentTroopId and LastEndTurnRound have setters, so callers can move the turn
 * position directly.
 */
using System.Collections.Generic;

namespace SongsOfConquest.Common.Battle.Facade
{
    public interface ICommonBattleQueueFacade
    {
        QueuedTroop this[int index] { get; set; }

        int Count { get; }

        void Replace(IList<QueuedTroop> queue);

        IList<QueuedTroop> Copy();

        IList<IBattleTroopState> GetQueueAsBattleStacks();

        IEnumerable<IBattleTroopState> GetTroopsRemainingInRound();

        int TurnsLeftInRound { get; }

        int CurrentRound { get; }

        int CurrentTurn { get; set; }

        int CurrentTroopId { get; set; }

        bool IsInRound(int battleTroopId, int roundNumber);

        int GetQueuePosition(QueuedTroop entryQueuedTroop);

        int LastEndTurnRound { get; set; }
    }
}
