/*
 * Client artifact facade that adds no behaviour and passes its lookup, provider and game config
 * straight to ArtifactFacade.
 */
using Fennelia.GameConfig;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Artifacts;

namespace SongsOfConquest.Client
{
    public class ClientArtifactFacade : ArtifactFacade, IClientArtifactFacade, IArtifactFacade
    {
        public ClientArtifactFacade(IArtifactLookup lookup
            , IArtifactProvider provider
            , IGameConfig gameConfig) : base(lookup, provider, gameConfig)
        {
        }
    }
}
