/*
 * Sets up an initial unsorted battle queue from the facade. It then sorts the queue on initiative,
 * using a bacteria lookup, the current round and the last end-turn round.
 */
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Battle.Facade;

namespace SongsOfConquest.Server.Battle.Facade
{
    public interface IServerBattleQueueFacade : ICommonBattleQueueFacade
    {
        void SetupInitialUnsortedQueue(IServerBattleFacade facade);
        void SortOnInitiative(
            IServerBattleFacade facade,
            IBacteriaLookup bacteriaLookup,
            int currentRound,
            int lastEndTurnRound
        );
    }
}
