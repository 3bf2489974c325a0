using Fennelia.Cartography;
using Fennelia.Cartography.Converter;
using Fennelia.Grid;
using Fennelia.Pathfinding;
using Fennelia.Utilities.Criteria;
using SongsOfConquest.Client.View.Effects;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Ai;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Common.Gamestate.Global;
using SongsOfConquest.Common.Lobby;
using SongsOfConquest.Common.Map;
using SongsOfConquest.Common.Map.Cache;
using SongsOfConquest.Server.Gamestate;
using SongsOfConquest.Server.Gamestate.Facade;
using Zenject;

namespace SongsOfConquest.Server.Adventure
{
    /// <summary>
    /// Binds the server side of an adventure in the adventure's container: the adventure state
    /// (with every provider interface it joins), the server facades that work on it, the server
    /// map entity manager, the adventure map (provider, manager, cartography, caches, pathfinding
    /// and stamps), the turn manager, the AI difficulty rules and the game criteria. The command
    /// handlers run on the server's container, so the contracts they inject are also bound there,
    /// resolved from this container.
    /// </summary>
    public class ServerAdventureInstaller : Installer<ServerAdventureInstaller>
    {
        /// <summary>
        /// Tiles per cartography chunk, as the cartography installer uses by default.
        /// </summary>
        private const int ChunkSize = 16;

        public override void InstallBindings()
        {
            AdventureLookupsInstaller.Install(Container);

            // One adventure state per adventure container; a sync or a load writes into it, so
            // every facade keeps working on the same instance.
            Container.BindInterfacesAndSelfTo<AdventureState>().AsSingle();
            // The adventure's map entities, bound under the adventure's id by the lookups.
            var adventure = Container;
            Container.Bind<IMapEntityManifest>()
                .FromMethod(_ => adventure.ResolveId<IMapEntityManifest>(ContextIdentifier.Adventure)).AsSingle();

            InstallMap();
            InstallFacades();

            Container.BindInterfacesAndSelfTo<AdventureTurnManager>().AsSingle();
            Container.BindInterfacesAndSelfTo<GameSessionTimeRetriever>().AsSingle();
            if (!Container.HasBinding<IAiAdventureDifficultySettings>())
            {
                Container.BindInterfacesAndSelfTo<AiAdventureDifficultySettings>().AsSingle();
            }
            // The criteria read the teams, commanders, map entities and rounds bound here.
            if (!Container.HasBinding<IGameCriteriaVariableManager>())
            {
                GameCriteriaInstaller.Install(Container);
            }

            ExportToServer();
        }

        private void InstallMap()
        {
            // The adventure map lives in the level state; the manager queues edits to it.
            Container.Bind<IMapProvider>().To<SongsOfConquest.Client.Adventure.AdventureMapProvider>().AsSingle();
            Container.BindInterfacesAndSelfTo<MapManager>().AsSingle();
            MapEntityInstaller.Install(Container, BindingLocation.Server);
            Container.Bind<IMapEntityProvider>().To<AdventureMapEntityProvider>().AsSingle();
            Container.BindInterfacesAndSelfTo<AdventureMapEntityCache>().AsSingle();
            var cartographyManifest = AdventureLookupsInstaller.LoadCartographyManifest(Container);
            Container.Bind<ICartographyManifest>().FromInstance(cartographyManifest).AsSingle();
            Container.BindInterfacesAndSelfTo<CartographyAdapter>().AsSingle();
            // Adventure maps are square tiles.
            Container.Bind<ICartographyConverter>().To<CartographyConverter>().AsSingle()
                .WithArguments(TranslatorType.Square, ChunkSize);
            Container.Bind<IStaticMapCache>().To<AdventureStaticMapCache>().AsSingle();
            Container.Bind(typeof(ICacheManager), typeof(IPathfinderCacheProvider)).To<AdventureCacheManager>().AsSingle();
            Container.Bind<IPathfinder>().To<Pathfinder>().AsSingle();
            // The stamp applier raises the special effects of a stamp; the server has no view
            // that binds their signals.
            if (!Container.HasBinding<SpecialAffectSignals>())
            {
                Container.Bind<SpecialAffectSignals>().AsSingle();
            }
            Container.BindInterfacesAndSelfTo<AdventureStampApplier>().AsSingle();
        }

        private void InstallFacades()
        {
            Container.BindInterfacesAndSelfTo<ServerAdventureFacade>().AsSingle();
            // The level facade also reads and writes the map, but the map contracts stay with the
            // provider and manager it wraps.
            Container.Bind(typeof(IServerLevelFacade), typeof(ICommonLevelFacade), typeof(ServerLevelFacade))
                .To<ServerLevelFacade>().AsSingle();
            Container.BindInterfacesAndSelfTo<ServerTeamFacade>().AsSingle();
            Container.BindInterfacesAndSelfTo<ServerCommanderFacade>().AsSingle();
            Container.BindInterfacesAndSelfTo<ServerTroopFacade>().AsSingle();
            Container.Bind(typeof(IServerMapEntityFacade), typeof(ICommonMapEntityFacade), typeof(IMapEntityLookup),
                    typeof(ServerMapEntityFacade))
                .To<ServerMapEntityFacade>().AsSingle();
            Container.BindInterfacesAndSelfTo<ServerCommandsFacade>().AsSingle();
            Container.BindInterfacesAndSelfTo<CommonBacteriaFacade>().AsSingle();
            Container.Bind(typeof(IServerArtifactFacade), typeof(IArtifactFacade)).To<ServerArtifactFacade>().AsSingle();
            Container.Bind(typeof(IServerResearchFacade), typeof(IResearchFacade)).To<ServerResearchFacade>().AsSingle();
        }

        /// <summary>
        /// The server's command processor creates the command handlers through the server's
        /// container, which cannot see this child container. The adventure contracts those
        /// handlers inject are bound there too, each resolved from this container when first
        /// asked for; contracts the server already has are left alone.
        /// </summary>
        private void ExportToServer()
        {
            var adventure = Container;
            var server = Container.ParentContainer;
            if (server == null)
            {
                return;
            }

            AdventureLookupsInstaller.ExportOne<IServerAdventureFacade>(adventure, server);
            AdventureLookupsInstaller.ExportOne<ICommonAdventureFacade>(adventure, server);
            AdventureLookupsInstaller.ExportOne<IAdventureState>(adventure, server);
            AdventureLookupsInstaller.ExportOne<ITeamProvider>(adventure, server);
            AdventureLookupsInstaller.ExportOne<IPartnershipProvider>(adventure, server);
            AdventureLookupsInstaller.Export(adventure, server);
        }
    }
}
