/*
 * Analytics contract for reporting a building purchase in a given game phase; the amount defaults
 * to 1.
 */
using SongsOfConquest.Common;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Gamestate;

namespace Analytics.Events
{
    public interface IBuildingEvents
    {
        void Purchase(ICommonAdventureFacade adventureFacade, 
            BuildingPurchase reference, 
            GamePhase phase, 
            int amount = 1);
    }
}
