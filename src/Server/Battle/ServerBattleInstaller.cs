using Fennelia.Cartography;
using Fennelia.Utilities;
using Fennelia.Cartography.Converter;
using Fennelia.Grid;
using Fennelia.Pathfinding;
using SongsOfConquest.Client.Battle;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Ai;
using SongsOfConquest.Common.Ai.Battle;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Battle.Facade;
using SongsOfConquest.Common.Battle.States;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Map;
using SongsOfConquest.Common.Map.Cache;
using SongsOfConquest.Common.Spells;
using SongsOfConquest.Common.Statistics;
using SongsOfConquest.Server.Bacterias;
using SongsOfConquest.Server.Entities;
using SongsOfConquest.Server.Battle.Facade;
using SongsOfConquest.Server.Spells;
using SongsOfConquest.Common.Gamestate;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Server.Battle
{
    /// <summary>
    /// Binds the server side of a battle in the battle's container: the battle state, the server
    /// battle facades that work on it, the battle map (provider, manager, cartography, caches and
    /// pathfinding), the battle trigger system, the spell handler, the reactive systems that keep
    /// the turn queue up to date, and the battle AI. The command handlers run on the server's
    /// container, so the contracts they inject are also bound there, resolved from this container.
    /// </summary>
    public class ServerBattleInstaller : Installer<ServerBattleInstaller>
    {
        /// <summary>
        /// Tiles per cartography chunk, as the cartography installer uses by default.
        /// </summary>
        private const int ChunkSize = 16;

        public override void InstallBindings()
        {
            BattleLookupsInstaller.Install(Container);

            // One battle state per battle container; ReplaceState copies a new battle into it, so
            // every facade keeps working on the same instance.
            Container.Bind<IBattleState>().FromInstance(new BattleState(0)).AsSingle();

            InstallMap(Container);
            Container.BindInterfacesAndSelfTo<CartographyAdapter>().AsSingle();
            InstallFacades();
            InstallSystems();

            // The battle AI reads the battle regions, which the region manager builds with the
            // adventure's facade; without an adventure there is no battle AI.
            if (Container.HasBinding<ICommonAdventureFacade>())
            {
                if (!Container.HasBinding<IAiSettings>())
                {
                    Container.BindInterfacesAndSelfTo<AiSettings>().AsSingle();
                }
                // The consideration assets and the scores are game data.
                var dataLoader = Container.Resolve<IDataLoader>();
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
                AiInstaller.Install(Container, BindingLocation.Server, ContextIdentifier.Battle,
                    actions, longTerm, dataLoader.Load<BattleAiDefines>("Ai/Battle/BattleAiDefines"));
            }
            else
            {
                UnityEngine.Debug.Log("[Battle] No adventure facade bound; the battle AI is not installed.");
            }

            ExportToServer();
        }

        /// <summary>
        /// The battle map bindings both sides share: provider, manager, cartography converter,
        /// caches and pathfinding over the map held by the bound battle state.
        /// </summary>
        public static void InstallMap(DiContainer container)
        {
            // The battle map lives in the battle state; the manager queues edits to it.
            container.Bind<IMapProvider>().To<BattleMapProvider>().AsSingle();
            container.Bind<IMapManager>().To<MapManager>().AsSingle();
            container.Bind<IMapEntityMapCache>().To<BattleMapEntityCache>().AsSingle();
            // Battles are fought on hex tiles.
            container.Bind<ICartographyConverter>().To<CartographyConverter>().AsSingle()
                .WithArguments(TranslatorType.Flat, ChunkSize);
            container.Bind<IStaticMapCache>().To<BattleStaticMapCache>().AsSingle();
            container.Bind(typeof(ICacheManager), typeof(IBattleCacheManager), typeof(IPathfinderCacheProvider))
                .To<BattleCacheManager>().AsSingle();
            container.Bind<IPathfinder>().To<Pathfinder>().AsSingle();
            container.Bind<BattlePathfinderMapCache>().AsSingle();
            container.BindInterfacesTo<BattlePathfinderMapCacheHandler>().AsSingle();
            container.Bind<BattlePointsInPath>().AsSingle();
            container.Bind<BattlePointsWithinReach>().AsSingle();
            container.Bind<IBattlePathfinder>().To<BattlePathfinder>().AsSingle();
        }

        private void InstallFacades()
        {
            Container.Bind<IServerMapEntityManager>().To<ServerMapEntityManager>().AsSingle();
            Container.Bind(typeof(IServerBattleFacade), typeof(ICommonBattleFacade), typeof(IUniqueIdProvider))
                .To<ServerBattleFacade>().AsSingle();
            Container.BindInterfacesTo<ServerBattleTeamFacade>().AsSingle();
            Container.BindInterfacesTo<ServerBattleCommanderFacade>().AsSingle();
            Container.BindInterfacesTo<ServerBattleTroopFacade>().AsSingle();
            Container.BindInterfacesTo<ServerBattleQueueFacade>().AsSingle();
            Container.BindInterfacesTo<ServerBattleMapEntityFacade>().AsSingle();
            // The level facade also reads and writes the map, but the map contracts above stay
            // with the provider and manager it wraps.
            Container.Bind(typeof(IServerBattleLevelFacade), typeof(ICommonBattleLevelFacade))
                .To<ServerBattleLevelFacade>().AsSingle();
            Container.BindInterfacesTo<ServerBattleCommandsFacade>().AsSingle();
            Container.Bind<ICommonBattleSpellFacade>().To<ServerBattleSpellFacade>().AsSingle();
            Container.Bind<ICommonBattleBacteriaFacade>().To<CommonBattleBacteriaFacade>().AsSingle();
            Container.Bind(typeof(IServerArtifactFacade), typeof(IArtifactFacade)).To<ServerArtifactFacade>().AsSingle();
            Container.Bind(typeof(IServerResearchFacade), typeof(IResearchFacade)).To<ServerResearchFacade>().AsSingle();
            Container.Bind(typeof(IArtifactProvider), typeof(IResearchProvider))
                .FromMethod(context => context.Container.Resolve<IBattleState>()).AsSingle();
            Container.Bind<IBattle>().To<Battle>().AsSingle();
            Container.Bind<IBattleStateFactory>().To<BattleStateFactory>().AsSingle();
        }

        private void InstallSystems()
        {
            // BattleTriggerSystemInstaller, after this installer in the scene, binds the battle's
            // ITriggerSystem; command handlers ask for it by the id "battle".
            Container.Bind<ITriggerSystem>().WithId("battle").FromResolve().AsCached();
            // The battle's effect system (BattleBacteriaSystemInstaller) by the id "battle".
            Container.Bind<IBacteriaSystem>().WithId("battle").FromResolve().AsCached();
            Container.Bind(typeof(IServerSpellHandler), typeof(ICommonSpellHandler)).To<ServerSpellHandler>().AsSingle();
            Container.Bind<ITroopAbilityUtility>().To<TroopAbilityUtility>().AsSingle();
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
            // Runs the battle's reactive systems on each executed command and frame.
            Container.BindInterfacesAndSelfTo<ServerSystem.ReactiveSystemManager>().AsSingle();
        }

        /// <summary>
        /// The server's command processor creates the command handlers through the server's
        /// container, which cannot see this child container. The battle contracts those handlers
        /// inject are bound there too, each resolved from this container when first asked for.
        /// </summary>
        private void ExportToServer()
        {
            var battle = Container;
            var server = Container.ParentContainer;
            if (server == null)
            {
                return;
            }

            server.Bind<ICommonBattleFacade>().FromMethod(_ => battle.Resolve<ICommonBattleFacade>()).AsSingle();
            server.Bind<IServerBattleFacade>().FromMethod(_ => battle.Resolve<IServerBattleFacade>()).AsSingle();
            server.Bind<ITriggerSystem>().WithId("battle").FromMethod(_ => battle.ResolveId<ITriggerSystem>("battle")).AsSingle();
            server.Bind<IBacteriaSystem>().WithId("battle").FromMethod(_ => battle.ResolveId<IBacteriaSystem>("battle")).AsSingle();
            server.Bind<IServerSpellHandler>().FromMethod(_ => battle.Resolve<IServerSpellHandler>()).AsSingle();
            server.Bind<ICommonSpellHandler>().FromMethod(_ => battle.Resolve<ICommonSpellHandler>()).AsSingle();
            server.Bind<ITroopAbilityUtility>().FromMethod(_ => battle.Resolve<ITroopAbilityUtility>()).AsSingle();
            server.Bind<BattlePathfinderMapCache>().FromMethod(_ => battle.Resolve<BattlePathfinderMapCache>()).AsSingle();
            server.Bind<BattlePointsInPath>().FromMethod(_ => battle.Resolve<BattlePointsInPath>()).AsSingle();
            server.Bind<BattlePointsWithinReach>().FromMethod(_ => battle.Resolve<BattlePointsWithinReach>()).AsSingle();
            server.Bind<IBattleStatisticsManager>().FromMethod(_ => battle.Resolve<IBattleStatisticsManager>()).AsSingle();
            server.Bind<IBattleStateFactory>().FromMethod(_ => battle.Resolve<IBattleStateFactory>()).AsSingle();
            BattleLookupsInstaller.Export(battle, server);
        }
    }
}
