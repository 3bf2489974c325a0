/*
 * Fills the server's adventure container in a fixed order: first the lookups and the adventure
 * state, then the map, cartography, caches and pathfinding, and then the facades, shared services,
 * reactive systems and command-handler services. InstallMap, InstallServices and Export are static
 * and take the container and location as arguments, so another adventure container can bind the
 * same shared parts. The last step exports selected adventure services into the parent server
 * container. Some of them are bound there as methods that resolve through this container, so the
 * server and the adventure use the same instances.
 */
using Fennelia.Cartography;
using Fennelia.Networking;
using Fennelia.Pathfinding;
using Fennelia.Utilities;
using Fennelia.Utilities.Criteria;
using SongsOfConquest.Client.Adventure;
using SongsOfConquest.Client.View.Effects;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Ai;
using SongsOfConquest.Common.Army;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Common.Gamestate.Global;
using SongsOfConquest.Common.Lobby;
using SongsOfConquest.Common.Map;
using SongsOfConquest.Common.Map.Cache;
using SongsOfConquest.Common.Triggers;
using SongsOfConquest.Server.Gamestate;
using SongsOfConquest.Server.Gamestate.Facade;
using SongsOfConquest.Server.Game;
using SongsOfConquest.Server.ServerSystem;
using SongsOfConquest.Utilities;
using Zenject;

namespace SongsOfConquest.Server.Adventure
{
    public class ServerAdventureInstaller : Installer<ServerAdventureInstaller>
    {
        /// <summary>
        /// Chunk size handed to the adventure cartography context in InstallMap.
        /// </summary>
        private const int ChunkSize = 16;

        /// <summary>
        /// Data path of the random events asset that InstallServices loads through IDataLoader.
        /// </summary>
        public const string RandomEventsManagerPath = "RandomEvents/RandomEventsManager";

        public override void InstallBindings()
        {
            AdventureLookupsInstaller.Install(Container);
            // Bound before InstallServices, which resolves IAdventureState during installation and
            // needs it bound by then.
            Container.BindInterfacesAndSelfTo<AdventureState>().AsSingle();
            InstallMap(Container, BindingLocation.Server);
            InstallFacades();
            InstallServices(Container);
            InstallSystems();
            InstallHandlerServices();
            // Runs last, so each service it exports to the server is already bound in this
            // container.
            ExportToServer();
        }

        /// <summary>
        /// The adventure map bindings both sides share.
        /// </summary>
        public static void InstallMap(DiContainer container, BindingLocation location)
        {
            // The unnamed manifest forwards to the one bound under the Adventure id, so code that
            // injects IMapEntityManifest without an id gets the adventure's manifest; it is looked
            // up on first request and then kept.
            container.Bind<IMapEntityManifest>()
                .FromMethod(_ => container.ResolveId<IMapEntityManifest>(ContextIdentifier.Adventure)).AsSingle();
            container.Bind<IMapProvider>().To<AdventureMapProvider>().AsSingle();
            container.BindInterfacesAndSelfTo<MapManager>().AsSingle();
            MapEntityInstaller.Install(container, location);
            container.Bind<IMapEntityProvider>().To<AdventureMapEntityProvider>().AsSingle();
            container.BindInterfacesAndSelfTo<AdventureMapEntityCache>().AsSingle();
            CartographyContextInstaller.Install(container, location, ContextIdentifier.Adventure, ChunkSize);
            container.Bind<IStaticMapCache>().To<AdventureStaticMapCache>().AsSingle();
            // One statement, so the cache manager and the pathfinder's cache provider are the same
            // AdventureCacheManager instance.
            container.Bind(typeof(ICacheManager), typeof(IPathfinderCacheProvider)).To<AdventureCacheManager>().AsSingle();
            // The pathfinder's constructor gets true here, whereas the battle container binds its
            // Pathfinder with no extra argument.
            container.Bind<IPathfinder>().To<Pathfinder>().AsSingle().WithArguments(true);
            container.BindInterfacesAndSelfTo<AdventureStampApplier>().AsSingle();
        }

        /// <summary>
        /// The turns, rules and command handlers' services both sides share.
        /// </summary>
        public static void InstallServices(DiContainer container)
        {
            container.BindInterfacesAndSelfTo<AdventureTurnManager>().AsSingle();
            container.BindInterfacesAndSelfTo<GameSessionTimeRetriever>().AsSingle();
            // Settings bound earlier are kept; a second binding would leave two matches, and
            // resolving a single instance of the interface would then fail.
            if (!container.HasBinding<IAiAdventureDifficultySettings>())
            {
                container.BindInterfacesAndSelfTo<AiAdventureDifficultySettings>().AsSingle();
            }
            if (!container.HasBinding<IGameCriteriaVariableManager>())
            {
                GameCriteriaInstaller.Install(container);
            }
            // Resolves the adventure state now, at install time, so IAdventureState must already
            // be bound whenever InstallServices is called.
            BuildingRequirementValidator.InstallBindings(container, container.Resolve<IAdventureState>());
            container.Bind<IArtifactInventory>().To<ArtifactInventory>().AsSingle();
            container.BindInterfacesAndSelfTo<MarketplaceSystem>().AsSingle();
            // The random events manager is loaded once from data during installation and bound as
            // that exact instance; IDataLoader must be resolvable by then.
            var randomEvents = container.Resolve<IDataLoader>().Load<IRandomEventsManager>(RandomEventsManagerPath);
            container.Bind<IRandomEventsManager>().FromInstance(randomEvents).AsSingle();
        }

        private void InstallSystems()
        {
            // Each reactive system here is a single instance bound under all its interfaces and
            // its own type, so it resolves under any of them.
            Container.BindInterfacesAndSelfTo<ReactiveSystemManager>().AsSingle();
            Container.BindInterfacesAndSelfTo<IncomeReactiveSystem>().AsSingle();
            Container.BindInterfacesAndSelfTo<BuildingConstructionReactiveSystem>().AsSingle();
            Container.BindInterfacesAndSelfTo<ResearchEnablerReactiveSystem>().AsSingle();
            Container.BindInterfacesAndSelfTo<ArtifactMarketsReactiveSystem>().AsSingle();
            Container.BindInterfacesAndSelfTo<OccupyTownStateReactiveSystem>().AsSingle();
            Container.BindInterfacesAndSelfTo<RazeTownStateReactiveSystem>().AsSingle();
            Container.BindInterfacesAndSelfTo<AttackCommanderReactiveSystem>().AsSingle();
            Container.BindInterfacesAndSelfTo<SyncAdventureStateReactiveSystem>().AsSingle();
            Container.BindInterfacesAndSelfTo<RandomEventsReactiveSystem>().AsSingle();
            Container.BindInterfacesAndSelfTo<AdventureGameOverReactiveSystem>().AsSingle();
            Container.Bind<ILoseConditionEvaluator>().To<LoseConditionEvaluator>().AsSingle();
            Container.Bind<IWinConditionEvaluator>().To<WinConditionEvaluator>().AsSingle();
            // The statistics collector receives BindingLocation.Server as a constructor argument.
            Container.BindInterfacesAndSelfTo<TeamStatisticsCollector>().AsSingle().WithArguments(BindingLocation.Server);
            Container.BindInterfacesAndSelfTo<ServerAutoTriggerController>().AsSingle();
            Container.BindInterfacesAndSelfTo<ServerDisconnectHandler>().AsSingle();
        }

        private void InstallFacades()
        {
            Container.BindInterfacesAndSelfTo<ServerAdventureFacade>().AsSingle();
            // Two interfaces and the concrete type share one ServerLevelFacade instance, so
            // server-only and common callers see the same object.
            Container.Bind(typeof(IServerLevelFacade), typeof(ICommonLevelFacade), typeof(ServerLevelFacade))
                .To<ServerLevelFacade>().AsSingle();
            Container.BindInterfacesAndSelfTo<ServerTeamFacade>().AsSingle();
            Container.BindInterfacesAndSelfTo<ServerCommanderFacade>().AsSingle();
            Container.BindInterfacesAndSelfTo<ServerTroopFacade>().AsSingle();
            // The server map entity facade also answers IMapEntityLookup, so every map entity
            // lookup in this container goes through that one instance.
            Container.Bind(typeof(IServerMapEntityFacade), typeof(ICommonMapEntityFacade), typeof(IMapEntityLookup),
                    typeof(ServerMapEntityFacade))
                .To<ServerMapEntityFacade>().AsSingle();
            Container.BindInterfacesAndSelfTo<ServerCommandsFacade>().AsSingle();
            Container.BindInterfacesAndSelfTo<CommonBacteriaFacade>().AsSingle();
            Container.Bind(typeof(IServerArtifactFacade), typeof(IArtifactFacade)).To<ServerArtifactFacade>().AsSingle();
            // The artifact and research facades each bind a server and a common interface to one
            // instance, as the battle container does.
            Container.Bind(typeof(IServerResearchFacade), typeof(IResearchFacade)).To<ServerResearchFacade>().AsSingle();
        }

        private void InstallHandlerServices()
        {
            Container.BindInterfacesAndSelfTo<ServerComponentTriggerController>().AsSingle();
            Container.BindInterfacesAndSelfTo<ArmyFactory>().AsSingle();
            // The instant battle resolver gets a fresh default Settings object made here, not one
            // loaded from data.
            Container.Bind<IInstantBattleResolver>().To<InstantBattleResolver>().AsSingle()
                .WithArguments(new InstantBattleResolver.Settings());
            Container.Bind<IBattleFinalizer>().To<BattleFinalizer>().AsSingle();
            Container.BindInterfacesAndSelfTo<AdventureTurnTimerManager>().AsSingle();
            // No camera or view listens on the server.
            Container.Bind<ICameraSignals>().To<CameraSignals>().AsSingle();
            Container.Bind<SpecialAffectSignals>().AsSingle();
        }

        /// <summary>
        /// Binds in the parent container what the command handlers of both sides inject.
        /// </summary>
        public static void Export(DiContainer adventure, DiContainer parent, BindingLocation location)
        {
            AdventureLookupsInstaller.ExportOne<ICommonAdventureFacade>(adventure, parent);
            AdventureLookupsInstaller.ExportOne<IAdventureState>(adventure, parent);
            AdventureLookupsInstaller.ExportOne<ITeamProvider>(adventure, parent);
            AdventureLookupsInstaller.Export(adventure, parent);
            AdventureLookupsInstaller.ExportOne<IAiAdventureDifficultySettings>(adventure, parent);
            AdventureLookupsInstaller.ExportOne<IMarketplaceSystem>(adventure, parent);
            AdventureLookupsInstaller.ExportOne<IGameCriteriaVariableManager>(adventure, parent);
            AdventureLookupsInstaller.ExportOne<IStampApplier>(adventure, parent);
            AdventureLookupsInstaller.ExportOne<IBuildingRequirementValidator>(adventure, parent);
            AdventureLookupsInstaller.ExportOne<IArtifactInventory>(adventure, parent);
            AdventureLookupsInstaller.ExportOne<IRandomEventsManager>(adventure, parent);
            // The parent gets the adventure's cache manager under the Adventure id, resolved
            // through the adventure container on first request; the id keeps it apart from any
            // unnamed ICacheManager binding.
            parent.Bind<ICacheManager>().WithId(ContextIdentifier.Adventure).FromMethod(_ => adventure.Resolve<ICacheManager>()).AsSingle();
            CartographyContextInstaller.RebindFromContext(parent, new ContainerContext(adventure), location, ContextIdentifier.Adventure);
        }

        private void ExportToServer()
        {
            // The adventure container exports into its parent, the server container.
            var adventure = Container;
            var server = Container.ParentContainer;
            AdventureLookupsInstaller.ExportOne<IServerAdventureFacade>(adventure, server);
            AdventureLookupsInstaller.ExportOne<IPartnershipProvider>(adventure, server);
            AdventureLookupsInstaller.ExportOne<IAiDataRegistry>(adventure, server);
            AdventureLookupsInstaller.ExportOne<IServerComponentTriggerController>(adventure, server);
            AdventureLookupsInstaller.ExportOne<ITriggerProvider>(adventure, server);
            AdventureLookupsInstaller.ExportOne<IInstantBattleResolver>(adventure, server);
            AdventureLookupsInstaller.ExportOne<IBattleFinalizer>(adventure, server);
            AdventureLookupsInstaller.ExportOne<IAdventureTurnTimerManager>(adventure, server);
            AdventureLookupsInstaller.ExportOne<ICameraSignals>(adventure, server);
            AdventureLookupsInstaller.ExportOne<SpecialAffectSignals>(adventure, server);
            AdventureLookupsInstaller.ExportOne<IArmyFactory>(adventure, server);
            // The handlers ask for the adventure's trigger system by two ids.
            server.Bind<ITriggerSystem>().WithId("adventure").FromMethod(_ => adventure.Resolve<ITriggerSystem>()).AsSingle();
            server.Bind<ITriggerSystem>().WithId(ContextIdentifier.Adventure).FromMethod(_ => adventure.Resolve<ITriggerSystem>()).AsSingle();
            // The shared exports come last, with Server as the location for the cartography
            // rebind.
            Export(adventure, server, BindingLocation.Server);
        }
    }
}
