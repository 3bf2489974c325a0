/*
 * Fills a battle's server container in order: first the lookups, one battle state and the flat hex
 * map with its caches and pathfinding, then the facades over that state, then the spell handler
 * and the reactive and trigger systems. The battle AI is installed only when an adventure facade
 * is bound, with its consideration assets loaded from data. Last, if the container has a parent,
 * the battle services that the server's command handlers need are bound there as lazy lookups into
 * this container. InstallState and Export are static, so another battle container can bind the
 * same state and exports.
 */
using Fennelia.Cartography;
using Fennelia.Utilities;
using Fennelia.Cartography.Converter;
using Fennelia.Grid;
using Fennelia.Pathfinding;
using SongsOfConquest.Client.Battle;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Ai;
using SongsOfConquest.Common.Ai.Battle;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Battle.Facade;
using SongsOfConquest.Common.Battle.States;
using SongsOfConquest.Common.Map;
using SongsOfConquest.Common.Map.Cache;
using SongsOfConquest.Common.Spells;
using SongsOfConquest.Common.Statistics;
using SongsOfConquest.Server.Bacterias;
using SongsOfConquest.Server.Entities;
using SongsOfConquest.Server.Battle.Facade;
using SongsOfConquest.Server.Spells;
using SongsOfConquest.Common.Gamestate;
using Zenject;

namespace SongsOfConquest.Server.Battle
{
    /// <summary>
    /// Binds the server side of a battle and passes what the server's command handlers inject up
    /// to the server's container.
    /// </summary>
    public class ServerBattleInstaller : Installer<ServerBattleInstaller>
    {
        /// <summary>
        /// Tiles per cartography chunk, as the cartography installer uses by default.
        /// </summary>
        private const int ChunkSize = 16;

        /// <summary>
        /// Order matters: InstallState binds the lookups, state and map that the facades and
        /// systems build on, and ExportToServer runs last, after everything it forwards is bound.
        /// </summary>
        public override void InstallBindings()
        {
            InstallState(Container);
            Container.BindInterfacesAndSelfTo<CartographyAdapter>().AsSingle();
            InstallFacades();
            InstallSystems();

            // The battle AI reads the battle regions, which the region manager builds with the
            // adventure's facade.
            if (Container.HasBinding<ICommonAdventureFacade>())
            {
                // A container that already binds IAiSettings keeps it and gets no second binding.
                if (!Container.HasBinding<IAiSettings>())
                {
                    Container.BindInterfacesAndSelfTo<AiSettings>().AsSingle();
                }
                // The consideration assets and the scores are game data.
                var dataLoader = Container.Resolve<IDataLoader>();
                // Every consideration asset, the target selection one and the AI defines are
                // loaded here, during installation.
                var actions = new AiBattleActionsProvider.Settings {
                    MeleeMovementConsiderationProvider = dataLoader.Load<EditableConsiderationProvider>("Ai/Battle/MeleeMovementConsiderations"),
                    RangedMovementConsiderationProvider = dataLoader.Load<EditableConsiderationProvider>("Ai/Battle/RangedMovementConsiderations"),
                    MeleeAttackConsiderationProvider = dataLoader.Load<EditableConsiderationProvider>("Ai/Battle/MeleeAttackConsiderations"),
                    RangedAttackConsiderationProvider = dataLoader.Load<EditableConsiderationProvider>("Ai/Battle/RangedAttackConsiderations"),
                    MeleeAttackEntityConsiderationProvider = dataLoader.Load<EditableConsiderationProvider>("Ai/Battle/MeleeAttackEntityConsiderations"),
                    RangeAttackEntityConsiderationProvider = dataLoader.Load<EditableConsiderationProvider>("Ai/Battle/RangedAttackEntityConsiderations")
                };
                var longTerm = new AiLongTermBattleOptionProvider.Settings {
                    selectTargetConsiderationProvider = dataLoader.Load<EditableConsiderationProvider>("Ai/Battle/SelectTargetConsiderations")
                };
                // The same AI install as the adventure's, but with the Battle context id and these
                // loaded settings where the adventure passes nulls.
                AiInstaller.Install(Container, BindingLocation.Server, ContextIdentifier.Battle,
                    actions, longTerm, dataLoader.Load<BattleAiDefines>("Ai/Battle/BattleAiDefines"));
            }
            else
            {
                // Only the AI is skipped; the state, map, facades and systems are bound and
                // exported either way.
                UnityEngine.Debug.Log("[Battle] No adventure facade bound; the battle AI is not installed.");
            }

            ExportToServer();
        }

        /// <summary>
        /// What both sides' battle containers bind alike: the lookups, one battle state (a new
        /// battle is copied into it), its map, and what reads the state.
        /// </summary>
        public static void InstallState(DiContainer container)
        {
            BattleLookupsInstaller.Install(container);
            // Constructed once with argument 0 during installation, so every resolve in this
            // container returns this one object.
            container.Bind<IBattleState>().FromInstance(new BattleState(0)).AsSingle();
            InstallMap(container);
            // Both interfaces resolve to the battle state bound above, fetched through the
            // resolving context's container on first request and then kept.
            container.Bind(typeof(IArtifactProvider), typeof(IResearchProvider))
                .FromMethod(context => context.Container.Resolve<IBattleState>()).AsSingle();
            container.Bind<ICommonBattleBacteriaFacade>().To<CommonBattleBacteriaFacade>().AsSingle();
            container.Bind<ITroopAbilityUtility>().To<TroopAbilityUtility>().AsSingle();
        }

        private static void InstallMap(DiContainer container)
        {
            container.Bind<IMapProvider>().To<BattleMapProvider>().AsSingle();
            container.Bind<IMapManager>().To<MapManager>().AsSingle();
            container.Bind<IMapEntityMapCache>().To<BattleMapEntityCache>().AsSingle();
            // Uses the Flat translator type, the same one VectorExtensions uses for its hex
            // neighbours, with the chunk size above.
            container.Bind<ICartographyConverter>().To<CartographyConverter>().AsSingle()
                .WithArguments(TranslatorType.Flat, ChunkSize);
            container.Bind<IStaticMapCache>().To<BattleStaticMapCache>().AsSingle();
            // One BattleCacheManager instance serves as general cache manager, battle cache
            // manager and pathfinder cache provider.
            container.Bind(typeof(ICacheManager), typeof(IBattleCacheManager), typeof(IPathfinderCacheProvider))
                .To<BattleCacheManager>().AsSingle();
            // Unlike the adventure pathfinder, this one gets no true argument.
            container.Bind<IPathfinder>().To<Pathfinder>().AsSingle();
            // The pathfinder map cache and the two point queries bind to their own types, which
            // lets ExportToServer forward these exact instances.
            container.Bind<BattlePathfinderMapCache>().AsSingle();
            container.BindInterfacesTo<BattlePathfinderMapCacheHandler>().AsSingle();
            container.Bind<BattlePointsInPath>().AsSingle();
            container.Bind<BattlePointsWithinReach>().AsSingle();
            container.Bind<IBattlePathfinder>().To<BattlePathfinder>().AsSingle();
        }

        private void InstallFacades()
        {
            Container.Bind<IServerMapEntityManager>().To<ServerMapEntityManager>().AsSingle();
            // The battle facade doubles as the unique id provider, so any id source resolved here
            // is that same facade instance.
            Container.Bind(typeof(IServerBattleFacade), typeof(ICommonBattleFacade), typeof(IUniqueIdProvider))
                .To<ServerBattleFacade>().AsSingle();
            Container.BindInterfacesTo<ServerBattleTeamFacade>().AsSingle();
            Container.BindInterfacesTo<ServerBattleCommanderFacade>().AsSingle();
            Container.BindInterfacesTo<ServerBattleTroopFacade>().AsSingle();
            Container.BindInterfacesTo<ServerBattleQueueFacade>().AsSingle();
            Container.BindInterfacesTo<ServerBattleMapEntityFacade>().AsSingle();
            // The server and common level facades share one ServerBattleLevelFacade instance.
            Container.Bind(typeof(IServerBattleLevelFacade), typeof(ICommonBattleLevelFacade))
                .To<ServerBattleLevelFacade>().AsSingle();
            Container.BindInterfacesTo<ServerBattleCommandsFacade>().AsSingle();
            Container.Bind<ICommonBattleSpellFacade>().To<ServerBattleSpellFacade>().AsSingle();
            Container.Bind(typeof(IServerArtifactFacade), typeof(IArtifactFacade)).To<ServerArtifactFacade>().AsSingle();
            Container.Bind(typeof(IServerResearchFacade), typeof(IResearchFacade)).To<ServerResearchFacade>().AsSingle();
            Container.Bind<IBattle>().To<Battle>().AsSingle();
            Container.Bind<IBattleStateFactory>().To<BattleStateFactory>().AsSingle();
        }

        private void InstallSystems()
        {
            // Gives the unnamed ITriggerSystem the extra id "battle"; AsCached keeps the resolved
            // object, so both requests return the same system, and an unnamed binding must be
            // resolvable from this container.
            Container.Bind<ITriggerSystem>().WithId("battle").FromResolve().AsCached();
            // The same id pattern, for the bacteria system.
            Container.Bind<IBacteriaSystem>().WithId("battle").FromResolve().AsCached();
            Container.Bind(typeof(IServerSpellHandler), typeof(ICommonSpellHandler)).To<ServerSpellHandler>().AsSingle();
            Container.BindInterfacesAndSelfTo<UpdateBattleQueueReactiveSystem>().AsSingle();
            Container.BindInterfacesAndSelfTo<OverwatchTroopAbilityReactiveSystem>().AsSingle();
            Container.BindInterfacesAndSelfTo<AurasReactiveAndTriggerSystem>().AsSingle();
            Container.BindInterfacesAndSelfTo<BuffTroopsOnEnemyDeathReactiveSystem>().AsSingle();
            Container.BindInterfacesAndSelfTo<BurrowTroopAbilityReactiveSystem>().AsSingle();
            Container.BindInterfacesAndSelfTo<DestroyBattleMapEntityReactiveSystem>().AsSingle();
            Container.BindInterfacesAndSelfTo<EssenceLeechReactiveSystem>().AsSingle();
            Container.BindInterfacesAndSelfTo<OneShotTroopAbilityReactiveSystem>().AsSingle();
            Container.BindInterfacesAndSelfTo<SongTroopAbilityReactiveSystem>().AsSingle();
            Container.BindInterfacesAndSelfTo<ZoneOfControlTriggerSystem>().AsSingle();
            Container.BindInterfacesAndSelfTo<BacteriasOfConquest.Server.Battle.BacteriaTroopAbilityReactiveSystem>().AsSingle();
            Container.BindInterfacesAndSelfTo<ServerSystem.ReactiveSystemManager>().AsSingle();
        }

        private void ExportToServer()
        {
            var battle = Container;
            var server = Container.ParentContainer;
            // Without a parent container nothing is exported, and the battle's services stay local
            // to it.
            if (server == null)
            {
                return;
            }

            Export(battle, server);
            // Each server binding resolves through the battle container on first request, and
            // AsSingle keeps that object, so the server and the battle share instances.
            server.Bind<IServerBattleFacade>().FromMethod(_ => battle.Resolve<IServerBattleFacade>()).AsSingle();
            // The server repeats the "battle" ids bound in InstallSystems, so handlers that ask by
            // id reach the battle's own trigger and bacteria systems.
            server.Bind<ITriggerSystem>().WithId("battle").FromMethod(_ => battle.ResolveId<ITriggerSystem>("battle")).AsSingle();
            server.Bind<IBacteriaSystem>().WithId("battle").FromMethod(_ => battle.ResolveId<IBacteriaSystem>("battle")).AsSingle();
            server.Bind<IServerSpellHandler>().FromMethod(_ => battle.Resolve<IServerSpellHandler>()).AsSingle();
            server.Bind<BattlePathfinderMapCache>().FromMethod(_ => battle.Resolve<BattlePathfinderMapCache>()).AsSingle();
            server.Bind<BattlePointsInPath>().FromMethod(_ => battle.Resolve<BattlePointsInPath>()).AsSingle();
            server.Bind<BattlePointsWithinReach>().FromMethod(_ => battle.Resolve<BattlePointsWithinReach>()).AsSingle();
            server.Bind<IBattleStatisticsManager>().FromMethod(_ => battle.Resolve<IBattleStatisticsManager>()).AsSingle();
            server.Bind<IBattleStateFactory>().FromMethod(_ => battle.Resolve<IBattleStateFactory>()).AsSingle();
        }

        /// <summary>
        /// What both sides' command handlers inject from the battle.
        /// </summary>
        public static void Export(DiContainer battle, DiContainer processor)
        {
            // Public and static, so it takes any pair of containers; ExportToServer calls it with
            // the server as processor.
            BattleLookupsInstaller.ExportOne<ICommonBattleFacade>(battle, processor);
            BattleLookupsInstaller.ExportOne<ICommonSpellHandler>(battle, processor);
            BattleLookupsInstaller.ExportOne<ITroopAbilityUtility>(battle, processor);
            // Adds the battle lookups' own exports after the three battle services.
            BattleLookupsInstaller.Export(battle, processor);
        }
    }
}
