using Fennelia.Networking;
using Fennelia.Cartography;
using Fennelia.Pathfinding;
using Fennelia.Utilities.Criteria;
using SongsOfConquest.Client.Adventure;
using SongsOfConquest.Client.Gamestate.Facade;
using SongsOfConquest.Client.Menu;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Ai;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Common.Gamestate.Global;
using SongsOfConquest.Common.Lobby;
using SongsOfConquest.Common.Map;
using SongsOfConquest.Common.Map.Cache;
using SongsOfConquest.Server.Adventure;
using SongsOfConquest.Server.Gamestate;
using Zenject;

namespace SongsOfConquest.Client.Gamestate
{
    /// <summary>
    /// Binds the client side of an adventure in the adventure's container: the client's copy of
    /// the adventure state (filled by the state sync), the client facades that work on it, the
    /// client map entity manager, the adventure map (provider, manager, cartography, caches,
    /// pathfinding and stamps), the fog memory, the turn manager, the AI difficulty rules and the
    /// game criteria. The command executors run on the client's container, so the contracts they
    /// inject are also bound there, resolved from this container.
    /// </summary>
    public class ClientAdventureInstaller : Installer<ClientAdventureInstaller>
    {
        /// <summary>
        /// Tiles per cartography chunk, as the cartography installer uses by default.
        /// </summary>
        private const int ChunkSize = 16;

        [Inject] private IGame _game;

        public override void InstallBindings()
        {
            AdventureLookupsInstaller.Install(Container);

            Container.BindInterfacesAndSelfTo<AdventureState>().AsSingle();
            // The adventure's map entities, bound under the adventure's id by the lookups.
            var adventure = Container;
            Container.Bind<IMapEntityManifest>()
                .FromMethod(_ => adventure.ResolveId<IMapEntityManifest>(ContextIdentifier.Adventure)).AsSingle();

            InstallMap();
            InstallFacades();

            Container.BindInterfacesAndSelfTo<AdventureTurnManager>().AsSingle();
            Container.BindInterfacesAndSelfTo<GameSessionTimeRetriever>().AsSingle();
            Container.BindInterfacesAndSelfTo<FogOfWarMemoryCache>().AsSingle();
            if (!Container.HasBinding<ITutorialManager>())
            {
                Container.BindInterfacesAndSelfTo<TutorialManager>().AsSingle();
            }
            if (!Container.HasBinding<IAiAdventureDifficultySettings>())
            {
                Container.BindInterfacesAndSelfTo<AiAdventureDifficultySettings>().AsSingle();
            }
            // The criteria read the teams, commanders, map entities and rounds bound here.
            if (!Container.HasBinding<IGameCriteriaVariableManager>())
            {
                GameCriteriaInstaller.Install(Container);
            }

            InstallSystems();
            InstallHandlerServices();
            ExportToClient();
        }

        /// <summary>
        /// The adventure's running systems on this side: the team statistics and their analytics,
        /// the sound banks and the audio listener over the map. The listener's serialized settings
        /// are the defaults.
        /// </summary>
        private void InstallSystems()
        {
            Container.BindInterfacesAndSelfTo<TeamStatisticsCollector>().AsSingle().WithArguments(BindingLocation.Client);
            Container.BindInterfacesAndSelfTo<AdventureAudioPreloader>().AsSingle();
            Container.BindInterfacesAndSelfTo<AudioListenerPositioner>().AsSingle().WithArguments(new AudioListenerPositioner.Settings());
        }

        private void InstallMap()
        {
            Container.Bind<IMapProvider>().To<AdventureMapProvider>().AsSingle();
            Container.BindInterfacesAndSelfTo<MapManager>().AsSingle();
            MapEntityInstaller.Install(Container, BindingLocation.Client);
            // The client's map entity components decide their triggers through it.
            Container.Bind<ICommonComponentTriggerController>().To<CommonComponentTriggerController>().AsSingle();
            Container.Bind<IMapEntityProvider>().To<AdventureMapEntityProvider>().AsSingle();
            Container.BindInterfacesAndSelfTo<AdventureMapEntityCache>().AsSingle();
            CartographyContextInstaller.Install(Container, BindingLocation.Client, ContextIdentifier.Adventure, ChunkSize);
            Container.Bind<IStaticMapCache>().To<AdventureStaticMapCache>().AsSingle();
            Container.Bind(typeof(ICacheManager), typeof(IPathfinderCacheProvider)).To<AdventureCacheManager>().AsSingle();
            Container.Bind<IPathfinder>().To<Pathfinder>().AsSingle();
            Container.BindInterfacesAndSelfTo<AdventureStampApplier>().AsSingle();
        }

        private void InstallFacades()
        {
            Container.BindInterfacesAndSelfTo<ClientAdventureFacade>().AsSingle();
            // The level facade also reads and writes the map, but the map contracts stay with the
            // provider and manager it wraps.
            Container.Bind(typeof(IClientLevelFacade), typeof(ICommonLevelFacade), typeof(ClientLevelFacade))
                .To<ClientLevelFacade>().AsSingle();
            Container.BindInterfacesAndSelfTo<ClientTeamFacade>().AsSingle();
            Container.BindInterfacesAndSelfTo<ClientCommanderFacade>().AsSingle();
            Container.BindInterfacesAndSelfTo<ClientTroopFacade>().AsSingle();
            Container.Bind(typeof(IClientMapEntityFacade), typeof(ICommonMapEntityFacade), typeof(IMapEntityLookup),
                    typeof(ClientMapEntityFacade))
                .To<ClientMapEntityFacade>().AsSingle();
            Container.BindInterfacesAndSelfTo<ClientCommandsFacade>().AsSingle();
            Container.BindInterfacesAndSelfTo<CommonBacteriaFacade>().AsSingle();
            Container.BindInterfacesAndSelfTo<ClientArtifactFacade>().AsSingle();
            Container.BindInterfacesAndSelfTo<ClientResearchFacade>().AsSingle();
        }

        /// <summary>
        /// What the command handlers use beside the facades.
        /// </summary>
        private void InstallHandlerServices()
        {
            BuildingRequirementValidator.InstallBindings(Container, Container.Resolve<IAdventureState>());
            Container.Bind<IArtifactInventory>().To<ArtifactInventory>().AsSingle();
            Container.BindInterfacesAndSelfTo<MarketplaceSystem>().AsSingle();
            var randomEvents = ServerAdventureInstaller.LoadRandomEventsManager(Container);
            Container.Bind<IRandomEventsManager>().FromInstance(randomEvents).AsSingle();
        }

        /// <summary>
        /// The client's command processor creates the command executors through the client's
        /// container, which cannot see this child container; the game's client context also hands
        /// out the adventure facade. These contracts are bound there too, resolved from this
        /// container; contracts the client already has are left alone.
        /// </summary>
        private void ExportToClient()
        {
            var adventure = Container;
            var client = Container.ParentContainer;
            if (client == null)
            {
                return;
            }

            AdventureLookupsInstaller.ExportOne<IClientAdventureFacade>(adventure, client);
            AdventureLookupsInstaller.ExportOne<ICommonAdventureFacade>(adventure, client);
            AdventureLookupsInstaller.ExportOne<IAdventureState>(adventure, client);
            AdventureLookupsInstaller.ExportOne<ITeamProvider>(adventure, client);
            AdventureLookupsInstaller.ExportOne<ITutorialManager>(adventure, client);
            AdventureLookupsInstaller.Export(adventure, client);
            AdventureLookupsInstaller.ExportOne<IAiAdventureDifficultySettings>(adventure, client);
            AdventureLookupsInstaller.ExportOne<IMarketplaceSystem>(adventure, client);
            AdventureLookupsInstaller.ExportOne<IGameCriteriaVariableManager>(adventure, client);
            AdventureLookupsInstaller.ExportOne<IStampApplier>(adventure, client);
            AdventureLookupsInstaller.ExportOne<IBuildingRequirementValidator>(adventure, client);
            AdventureLookupsInstaller.ExportOne<IArtifactInventory>(adventure, client);
            AdventureLookupsInstaller.ExportOne<IRandomEventsManager>(adventure, client);
            client.Bind<ICacheManager>().WithId(ContextIdentifier.Adventure).FromMethod(_ => adventure.Resolve<ICacheManager>()).AsSingle();
            // Validators of server-made requests read the hosting server's adventure.
            client.Bind<IServerAdventureFacade>().FromMethod(_ => _game.server.Context.GetInstance<IServerAdventureFacade>()).AsSingle();
            // The scene's cartography installer takes the adventure's cartography from the game's
            // client context by the Adventure id.
            CartographyContextInstaller.RebindFromContext(client, new ContainerContext(adventure), BindingLocation.Client, ContextIdentifier.Adventure);
        }
    }
}
