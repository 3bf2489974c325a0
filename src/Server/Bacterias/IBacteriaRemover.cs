/*
 * Removes a given bacteria from a bacteria owner's state, taking a change set for the bacteria
 * system.
 */
namespace SongsOfConquest.Server.Bacterias
{
    using SongsOfConquest.Common.Bacterias;
    using SongsOfConquest.Common.Entities;
    using SongsOfConquest.Common.Gamestate;

    public interface IBacteriaRemover
    {
        
        void RemoveBacteriaFromState(IBacteriaOwner state, BacteriaReference bacteriaToRemove, IBacteriaSystemChangeSet changeSet);

    }
}
