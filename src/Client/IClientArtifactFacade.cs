using SongsOfConquest.Common;

namespace SongsOfConquest.Client
{
    /// <summary>
    /// The artifact store as the client sees it; the client adds nothing to the shared contract.
    /// </summary>
    public interface IClientArtifactFacade : IArtifactFacade
    {
    }
}
