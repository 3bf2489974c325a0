using Fennelia.GameConfig;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Artifacts;
using SongsOfConquest.Common.Gamestate.Global;

namespace SongsOfConquest.Server
{
    /// <summary>
    /// Server binding of the shared artifact logic; only the server creates new artifact states.
    /// A created state is not added here: the caller adds it (directly or through a command).
    /// </summary>
    public class ServerArtifactFacade : ArtifactFacade, IServerArtifactFacade, IArtifactFacade
    {
        private readonly IAdventureStateFactory _adventureStateFactory;

        public ServerArtifactFacade(IArtifactLookup lookup
            , IArtifactProvider provider
            , IGameConfig gameConfig
            , IAdventureStateFactory adventureStateFactory) : base(lookup, provider, gameConfig)
        {
            _adventureStateFactory = adventureStateFactory;
        }

        public IArtifactState Create(ArtifactTypes type, int commanderId = -1)
        {
            // The factory gives the state and each of its effects a fresh id from the provider.
            var state = _adventureStateFactory.CreateArtifact(new ArtifactReference { type = type }, _provider.GenerateUniqueId);
            state.OwnerId = commanderId;
            return state;
        }
    }
}
