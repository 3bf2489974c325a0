using Fennelia.Cartography;
using Fennelia.Cartography.Converter;
using Fennelia.Grid;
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
using UnityEngine;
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

        public const string RandomEventsManagerPath = "RandomEvents/RandomEventsManager";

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

            InstallSystems();
            InstallHandlerServices();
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

        /// <summary>
        /// The running systems: the reactive systems the manager runs on each executed command and
        /// frame, the lose and win rules of the game over, the team statistics and the listeners.
        /// </summary>
        private void InstallSystems()
        {
            Container.BindInterfacesAndSelfTo<ReactiveSystemManager>().AsSingle();
            Container.BindInterfacesAndSelfTo<IncomeReactiveSystem>().AsSingle();
            Container.BindInterfacesAndSelfTo<BuildingConstructionReactiveSystem>().AsSingle();
            Container.BindInterfacesAndSelfTo<ResearchEnablerReactiveSystem>().AsSingle();
            Container.BindInterfacesAndSelfTo<ArtifactMarketsReactiveSystem>().AsSingle();
            Container.BindInterfacesAndSelfTo<OccupyTownStateReactiveSystem>().AsSingle();
            Container.BindInterfacesAndSelfTo<RazeTownStateReactiveSystem>().AsSingle();
            Container.BindInterfacesAndSelfTo<AttackCommanderReactiveSystem>().AsSingle();
            Container.BindInterfacesAndSelfTo<SyncAdventureStateReactiveSystem>().AsSingle();
            Container.BindInterfacesAndSelfTo<AdventureGameOverReactiveSystem>().AsSingle();
            Container.Bind<ILoseConditionEvaluator>().To<LoseConditionEvaluator>().AsSingle();
            Container.Bind<IWinConditionEvaluator>().To<WinConditionEvaluator>().AsSingle();
            Container.BindInterfacesAndSelfTo<TeamStatisticsCollector>().AsSingle().WithArguments(BindingLocation.Server);
            Container.BindInterfacesAndSelfTo<ServerAutoTriggerController>().AsSingle();
            Container.BindInterfacesAndSelfTo<ServerDisconnectHandler>().AsSingle();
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
        /// What the command handlers use beside the facades. The trigger controller, the army
        /// factory and the marketplace are bound here, before the export, so the later installers
        /// find them.
        /// </summary>
        private void InstallHandlerServices()
        {
            BuildingRequirementValidator.InstallBindings(Container, Container.Resolve<IAdventureState>());
            Container.Bind<IArtifactInventory>().To<ArtifactInventory>().AsSingle();
            Container.BindInterfacesAndSelfTo<ServerComponentTriggerController>().AsSingle();
            Container.BindInterfacesAndSelfTo<ArmyFactory>().AsSingle();
            Container.BindInterfacesAndSelfTo<MarketplaceSystem>().AsSingle();
            var randomEvents = LoadRandomEventsManager(Container);
            Container.Bind<IRandomEventsManager>().FromInstance(randomEvents).AsSingle();
            Container.Bind<IInstantBattleResolver>().To<InstantBattleResolver>().AsSingle()
                .WithArguments(new InstantBattleResolver.Settings());
            Container.Bind<IBattleFinalizer>().To<BattleFinalizer>().AsSingle();
            Container.BindInterfacesAndSelfTo<AdventureTurnTimerManager>().AsSingle();
            // No camera listens on the server.
            Container.Bind<ICameraSignals>().To<CameraSignals>().AsSingle();
        }

        public static IRandomEventsManager LoadRandomEventsManager(DiContainer container)
        {
            return container.Resolve<IDataLoader>().Load<IRandomEventsManager>(RandomEventsManagerPath);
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
            AdventureLookupsInstaller.ExportOne<IAiAdventureDifficultySettings>(adventure, server);
            AdventureLookupsInstaller.ExportOne<IAiDataRegistry>(adventure, server);
            AdventureLookupsInstaller.ExportOne<IServerComponentTriggerController>(adventure, server);
            AdventureLookupsInstaller.ExportOne<IMarketplaceSystem>(adventure, server);
            AdventureLookupsInstaller.ExportOne<ITriggerProvider>(adventure, server);
            AdventureLookupsInstaller.ExportOne<IPartnershipProvider>(adventure, server);
            AdventureLookupsInstaller.ExportOne<IGameCriteriaVariableManager>(adventure, server);
            AdventureLookupsInstaller.ExportOne<IStampApplier>(adventure, server);
            AdventureLookupsInstaller.ExportOne<IBuildingRequirementValidator>(adventure, server);
            AdventureLookupsInstaller.ExportOne<IArtifactInventory>(adventure, server);
            AdventureLookupsInstaller.ExportOne<IRandomEventsManager>(adventure, server);
            AdventureLookupsInstaller.ExportOne<IInstantBattleResolver>(adventure, server);
            AdventureLookupsInstaller.ExportOne<IBattleFinalizer>(adventure, server);
            AdventureLookupsInstaller.ExportOne<IAdventureTurnTimerManager>(adventure, server);
            AdventureLookupsInstaller.ExportOne<ICameraSignals>(adventure, server);
            AdventureLookupsInstaller.ExportOne<SpecialAffectSignals>(adventure, server);
            AdventureLookupsInstaller.ExportOne<IArmyFactory>(adventure, server);
            server.Bind<ICacheManager>().WithId(ContextIdentifier.Adventure).FromMethod(_ => adventure.Resolve<ICacheManager>()).AsSingle();
            // The handlers ask for the adventure's trigger system by two ids.
            server.Bind<ITriggerSystem>().WithId("adventure").FromMethod(_ => adventure.Resolve<ITriggerSystem>()).AsSingle();
            server.Bind<ITriggerSystem>().WithId(ContextIdentifier.Adventure).FromMethod(_ => adventure.Resolve<ITriggerSystem>()).AsSingle();
            CartographyContextInstaller.RebindFromContext(server, new ContainerContext(adventure), BindingLocation.Server, ContextIdentifier.Adventure);
        }
    }
}
