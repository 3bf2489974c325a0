/*
 * Builds the client battle container: the shared battle state, the cartography adapters, the
 * client facades and the per-battle systems, then exports chosen services to the parent client
 * container. Each binding made here is a single instance, and the export step runs last so that it
 * sees the finished bindings.
 */
using Fennelia.Cartography;
using SongsOfConquest.Client.Battle.Facade;
using SongsOfConquest.Client.Entities;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Battle.Facade;
using SongsOfConquest.Common.Spells;
using Fennelia.Networking;
using SongsOfConquest.Server.Battle;
using Zenject;

namespace SongsOfConquest.Client.Battle
{
    /// <summary>
    /// Binds the client side of a battle (the battle AI thinks on the server only) and passes
    /// what the client's response executors inject up to the client's container.
    /// </summary>
    public class ClientBattleInstaller : Installer<ClientBattleInstaller>
    {
        [Inject] private IGame _game;

        public override void InstallBindings()
        {
            ServerBattleInstaller.InstallState(Container);
            // Falls back to the cartography manifest itself, cast when first resolved; a manifest
            // that does not implement ICartographyVisualManifest throws InvalidCastException at
            // that point.
            if (!Container.HasBinding<ICartographyVisualManifest>())
            {
                Container.Bind<ICartographyVisualManifest>()
                    .FromMethod(context => (ICartographyVisualManifest)context.Container.Resolve<ICartographyManifest>()).AsSingle();
            }

            Container.BindInterfacesAndSelfTo<CartographyVisualAdapter>().AsSingle();
            // The settings are read from the manifest on first resolve and cached after that.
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
            Container.BindInterfacesTo<ClientBattleMapEntityFacade>().AsSingle();
            // One instance serves both interfaces, so client code and common code see the same
            // level state.
            Container.Bind(typeof(IClientBattleLevelFacade), typeof(ICommonBattleLevelFacade))
                .To<ClientBattleLevelFacade>().AsSingle();
            Container.Bind(typeof(IClientArtifactFacade), typeof(IArtifactFacade)).To<ClientArtifactFacade>().AsSingle();
            Container.Bind(typeof(IClientResearchFacade), typeof(IResearchFacade)).To<ClientResearchFacade>().AsSingle();

            Container.Bind<ICommonSpellHandler>().To<CommonSpellHandler>().AsSingle();
            // The systems and the export come after the facades; the export reads the battle
            // container's bindings, so it has to stay last.
            InstallSystems();
            ExportToClient();
        }

        private void InstallSystems()
        {
            Container.BindInterfacesAndSelfTo<BattleTurnTimerManager>().AsSingle();
            Container.BindInterfacesAndSelfTo<BattleAudioPreloader>().AsSingle();
            Container.BindInterfacesAndSelfTo<BattleParameterAudioReporter>().AsSingle();
        }

        private void ExportToClient()
        {
            var battle = Container;
            // With no parent, the battle container is the root and nothing is exported.
            var client = Container.ParentContainer;
            if (client == null)
            {
                return;
            }

            BattleLookupsInstaller.ExportOne<IClientBattleFacade>(battle, client);
            ServerBattleInstaller.Export(battle, client);
            // The server's battle facade is fetched from the server context the first time the
            // client container asks for it, then cached by AsSingle; _game is injected into this
            // installer before InstallBindings runs.
            client.Bind<IServerBattleFacade>().FromMethod(_ => _game.server.Context.GetInstance<IServerBattleFacade>()).AsSingle();
        }
    }
}
