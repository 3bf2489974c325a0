/*
 * Registers the battle bacteria services in the Zenject container: the updater, the reactive
 * system, five modifier handlers, the graph builder and the change set. It then adds the bacteria
 * manifest's battle bindings and the shared bacteria system bindings.
 */
using Zenject;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Battle.Facade;
using Fennelia.Networking.Commands;
using Fennelia.Networking;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Server.Bacterias;
using UnityEngine;
using Fennelia.Utilities;
using SongsOfConquest.Common;
using SongsOfConquest.Server.ServerSystem;

namespace SongsOfConquest.Server.Battle.Bacterias
{
    public class BattleBacteriaSystemInstaller : Installer<BattleBacteriaSystemInstaller>
    {
        private IDataLoader _dataLoader;

        public BattleBacteriaSystemInstaller
        (
            IDataLoader dataLoader
         ) : base()
        {
            this._dataLoader = dataLoader;
        }

        public override void InstallBindings()
        {
            Container.BindInterfacesAndSelfTo<BattleBacteriaUpdater>().AsSingle();
            Container.BindInterfacesAndSelfTo<BattleBacteriaReactiveSystem>().AsSingle().WithArguments((int)SystemPriority.Low);

            Container.BindInterfacesAndSelfTo<AllTroopsBattleModifierHandler>().AsSingle();
            Container.BindInterfacesAndSelfTo<GlobalBattleModifierHandler>().AsSingle();
            Container.BindInterfacesAndSelfTo<CommanderBattleModifierHandler>().AsSingle();
            Container.BindInterfacesAndSelfTo<TeamBattleModifierHandler>().AsSingle();
            Container.BindInterfacesAndSelfTo<InheritanceBattleModifierHandler>().AsSingle();

            Container.BindInterfacesAndSelfTo<BattleBacteriaSystemGraphBuilder>().AsSingle();
            // This binding supplies the battle change set only where an IBacteriaSystem is being
            // injected, not to other consumers of its interfaces.
            Container.BindInterfacesAndSelfTo<BattleBacteriaSystemChangeSet>().AsSingle().WhenInjectedInto<IBacteriaSystem>();

            // The manifest is loaded from its data path and adds its own battle bindings before
            // the shared installer runs.
            _dataLoader.Load<IBacteriaManifest>("Bacterias/BacteriaManifest").InstallBattle(Container);
            BacteriaSystemInstaller.Install(Container);
        }
    }
}
