using SongsOfConquest.Common;

namespace SongsOfConquest.Client
{
    /// <summary>
    /// The research store as the client sees it; the client adds nothing to the shared contract.
    /// </summary>
    public interface IClientResearchFacade : IResearchFacade
    {
    }
}
