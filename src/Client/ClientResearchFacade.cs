/*
 * Client research facade that adds nothing and forwards its lookup and provider to the
 * ResearchFacade constructor.
 */
using Fennelia.GameConfig;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Research;

namespace SongsOfConquest.Client
{
    public class ClientResearchFacade : ResearchFacade, IClientResearchFacade, IResearchFacade
    {

        public ClientResearchFacade(IResearchLookup lookup
        , IResearchProvider provider) : base(lookup, provider)
        {
        }
    }
}
