using Fennelia.Cartography;
using Fennelia.Utilities;
using SongsOfConquest.Client.Battle.Facade;
using SongsOfConquest.Client.Entities;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Ai;
using SongsOfConquest.Common.Ai.Battle;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Battle.Facade;
using SongsOfConquest.Common.Battle.States;
using SongsOfConquest.Common.Spells;
using Fennelia.Networking;
using SongsOfConquest.Server.Battle;
using SongsOfConquest.Common.Gamestate;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Battle
{
    /// <summary>
    /// Binds the client side of a battle in the battle's container: the client's copy of the
    /// battle state, the client battle facades over it, the battle map and the battle AI of this
    /// client. The client's command processor executes responses through the client's container,
    /// so the battle facades the executors inject are also bound there, resolved from this
    /// container.
    /// </summary>
    public class ClientBattleInstaller : Installer<ClientBattleInstaller>
    {
        [Inject] private IGame _game;

        public override void InstallBindings()
        {
            BattleLookupsInstaller.Install(Container);
            if (!Container.HasBinding<ICartographyVisualManifest>())
            {
                Container.Bind<ICartographyVisualManifest>()
                    .FromMethod(context => (ICartographyVisualManifest)context.Container.Resolve<ICartographyManifest>()).AsSingle();
            }

            // The client's copy of the battle; the server's sync commands overwrite it in place.
            Container.Bind<IBattleState>().FromInstance(new BattleState(0)).AsSingle();

            ServerBattleInstaller.InstallMap(Container);
            // The battle view's cartography draws the battle map.
            Container.BindInterfacesAndSelfTo<CartographyVisualAdapter>().AsSingle();
            Container.Bind<CartographySettings>().FromMethod(context => context.Container.Resolve<ICartographyManifest>().Settings).AsSingle();

            Container.Bind<IClientMapEntityManager>().To<ClientMapEntityManager>().AsSingle();
            Container.BindInterfacesAndSelfTo<ClientBattleFacade>().AsSingle();
            Container.BindInterfacesTo<ClientBattleCommandsFacade>().AsSingle();
            Container.BindInterfacesTo<ClientBattleSelectionFacade>().AsSingle();
            Container.BindInterfacesTo<ClientBattleSpellFacade>().AsSingle();
            Container.BindInterfacesTo<ClientBattleTeamFacade>().AsSingle();
            Container.BindInterfacesTo<ClientBattleCommanderFacade>().AsSingle();
            Container.BindInterfacesTo<ClientBattleTroopFacade>().AsSingle();
            Container.Bind<ICommonBattleQueueFacade>().To<CommonBattleQueueFacade>().AsSingle();
            Container.Bind<ICommonBattleBacteriaFacade>().To<CommonBattleBacteriaFacade>().AsSingle();
            Container.BindInterfacesTo<ClientBattleMapEntityFacade>().AsSingle();
            // The level facade also reads and writes the map, but the map contracts stay with the
            // provider and manager it wraps.
            Container.Bind(typeof(IClientBattleLevelFacade), typeof(ICommonBattleLevelFacade))
                .To<ClientBattleLevelFacade>().AsSingle();
            Container.Bind(typeof(IClientArtifactFacade), typeof(IArtifactFacade)).To<ClientArtifactFacade>().AsSingle();
            Container.Bind(typeof(IClientResearchFacade), typeof(IResearchFacade)).To<ClientResearchFacade>().AsSingle();
            Container.Bind(typeof(IArtifactProvider), typeof(IResearchProvider))
                .FromMethod(context => context.Container.Resolve<IBattleState>()).AsSingle();

            // The battle AI reads the battle regions, which the region manager builds with the
            // adventure's facade, and its knowledge sources read the server's battle facade; without
            // both there is no battle AI on this side.
            if (Container.HasBinding<ICommonAdventureFacade>() && Container.HasBinding<SongsOfConquest.Server.Battle.IServerBattleFacade>())
            {
                if (!Container.HasBinding<IAiSettings>())
                {
                    Container.BindInterfacesAndSelfTo<AiSettings>().AsSingle();
                }
                AiInstaller.Install(Container, BindingLocation.Client, ContextIdentifier.Battle,
                    new AiBattleActionsProvider.Settings(), new AiLongTermBattleOptionProvider.Settings(), new BattleAiDefines());
            }
            else
            {
                UnityEngine.Debug.Log("[Battle] No adventure facade bound; the battle AI is not installed.");
            }

            Container.Bind<ICommonSpellHandler>().To<CommonSpellHandler>().AsSingle();
            Container.Bind<ITroopAbilityUtility>().To<TroopAbilityUtility>().AsSingle();
            InstallSystems();
            ExportToClient();
        }

        /// <summary>
        /// The battle's running systems on this side: the turn timer and the battle's sound.
        /// </summary>
        private void InstallSystems()
        {
            Container.BindInterfacesAndSelfTo<BattleTurnTimerManager>().AsSingle();
            Container.BindInterfacesAndSelfTo<BattleAudioPreloader>().AsSingle();
            Container.BindInterfacesAndSelfTo<BattleParameterAudioReporter>().AsSingle();
        }

        /// <summary>
        /// Binds, in the client's container, the battle facades the response executors inject.
        /// </summary>
        private void ExportToClient()
        {
            var battle = Container;
            var client = Container.ParentContainer;
            if (client == null)
            {
                return;
            }

            client.Bind<IClientBattleFacade>().FromMethod(_ => battle.Resolve<IClientBattleFacade>()).AsSingle();
            client.Bind<ICommonBattleFacade>().FromMethod(_ => battle.Resolve<ICommonBattleFacade>()).AsSingle();
            client.Bind<ICommonSpellHandler>().FromMethod(_ => battle.Resolve<ICommonSpellHandler>()).AsSingle();
            client.Bind<ITroopAbilityUtility>().FromMethod(_ => battle.Resolve<ITroopAbilityUtility>()).AsSingle();
            // Validators of server-made requests read the hosting server's battle.
            client.Bind<IServerBattleFacade>().FromMethod(_ => _game.server.Context.GetInstance<IServerBattleFacade>()).AsSingle();
            BattleLookupsInstaller.Export(battle, client);
        }
    }
}
