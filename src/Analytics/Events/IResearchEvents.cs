/*
 * Analytics contract for a research purchase by name and game phase; the amount defaults to 1.
 */
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Gamestate;

namespace Analytics.Events
{
    public interface IResearchEvents
    {
        void Purchase(ICommonAdventureFacade adventureFacade, 
            string researchName, 
            GamePhase phase, 
            int amount = 1);
    }
}
