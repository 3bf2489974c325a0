/*
 * Updates one bacteria, identified by reference, on a given owner, using the supplied change set.
 */
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Gamestate;

namespace SongsOfConquest.Server.Bacterias
{
    public interface IBacteriaUpdater
    {
        void UpdateBacteria(IBacteriaOwner bacteriaOwner, BacteriaReference bacteriaToUpdate, IBacteriaSystemChangeSet changeSet);
    }
}
