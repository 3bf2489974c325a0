/*
 * Analytics contract for troop purchases and upgrades, each reported with the troop reference and
 * the game phase.
 */
using SongsOfConquest.Common;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Gamestate;

namespace Analytics.Events
{
    public interface ITroopEvents
    {
        void Purchase(ICommonAdventureFacade adventureFacade, TroopReference reference, GamePhase phase);
        void Upgrade(ICommonAdventureFacade adventureFacade, TroopReference reference, GamePhase phase);
    }
}
