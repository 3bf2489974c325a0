/*
 * Looks up, creates on demand and destroys bacterias. Creation needs a graph node and a change
 * set, while destruction goes by numeric id.
 */
using SongsOfConquest.Common.Bacterias;

namespace SongsOfConquest.Server.Bacterias
{
    public interface IBacteriaManager
    {
        IBacteria GetBacteria(BacteriaReference bacteriaRef);
        IBacteria GetOrCreateBacteria(BacteriaReference bacteriaRef, IBacteriaSystemNode graphNode, IBacteriaSystemChangeSet changeSet);
        void DestroyBacteria(int bacteriaId);

        void ClearCachedBacterias();
    }
}
