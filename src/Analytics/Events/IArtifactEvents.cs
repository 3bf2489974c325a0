/*
 * Analytics contract for reporting an artifact equipped on a commander, with the amount and the
 * game phase it happened in.
 */
using SongsOfConquest.Common;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Gamestate;

namespace Analytics.Events
{
    public interface IArtifactEvents
    {
        void Equip(ICommonAdventureFacade adventureFacade, 
            CommanderReference wielder, 
            ArtifactReference artifact, 
            int amount, 
            GamePhase phase);
    }
}
