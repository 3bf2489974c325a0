/*
 * Creates an artifact state, with commanderId defaulting to -1 when none is given.
 */
using SongsOfConquest.Common;

namespace SongsOfConquest.Server
{
    public interface IServerArtifactFacade : IArtifactFacade
    {
        IArtifactState Create(ArtifactTypes type, int commanderId = -1);
    }
}
