/*
 * Analytics contract for reporting how a map ended for an AI team, with reason and condition.
 */
using Fennelia.Networking;
using SongsOfConquest.Common.Gamestate;

namespace Analytics.Events
{
    public interface IAiEvents
    {
        void MapEnded(IGame game, 
            ICommonAdventureFacade adventureFacade, 
            int teamId, 
            GameOverReason reason, 
            string condition);
    }
}
