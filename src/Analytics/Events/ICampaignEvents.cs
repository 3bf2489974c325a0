/*
 * Analytics contract marking the start of a campaign map and its end with a reason.
 */
using Fennelia.Networking;
using SongsOfConquest.Client.Gamestate;

namespace Analytics.Events
{
    public interface ICampaignEvents
    {
        void CampaignMapStarted(IGame game, IClientAdventureFacade adventureFacade);
        void CampaignMapEnded(IGame game, IClientAdventureFacade adventureFacade, GameOverReason reason);
    }
}
