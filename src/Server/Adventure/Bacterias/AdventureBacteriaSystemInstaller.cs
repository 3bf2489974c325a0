/*
 * Registers the adventure bacteria services in the Zenject container as singles: the updater, the
 * reactive system, one modifier handler per propagation kind, the graph builder and the change
 * set. It then lets the loaded bacteria manifest add its adventure bindings and finally installs
 * the shared bacteria system bindings into the same container.
 */
using Fennelia.Utilities;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Server.Bacterias;
using Zenject;

namespace SongsOfConquest.Server.Adventure.Bacterias
{
    public class AdventureBacteriaSystemInstaller : Installer<AdventureBacteriaSystemInstaller>
    {
        private IDataLoader _dataLoader;

        public AdventureBacteriaSystemInstaller(IDataLoader dataLoader)
        {
            _dataLoader = dataLoader;
        }

        public override void InstallBindings()
        {
            Container.BindInterfacesAndSelfTo<AdventureBacteriaUpdater>()
                .AsSingle();

            Container.BindInterfacesAndSelfTo<AdventureBacteriaReactiveSystem>()
                .AsSingle()
                .WithArguments(1);

            Container.BindInterfacesAndSelfTo<AllTroopsAdventureModifierHandler>()
                .AsSingle();

            Container.BindInterfacesAndSelfTo<GlobalAdventureModifierHandler>()
                .AsSingle();

            Container.BindInterfacesAndSelfTo<CommanderAdventureModifierHandler>()
                .AsSingle();

            Container.BindInterfacesAndSelfTo<TeamAdventureModifierHandler>()
                .AsSingle();
            
            Container.BindInterfacesAndSelfTo<InheritanceAdventureModifierHandler>()
                .AsSingle();

            Container.BindInterfacesAndSelfTo<AdventureBacteriaSystemGraphBuilder>()
                .AsSingle();
            
            // This change set is handed only to consumers injected as IBacteriaSystem, not to
            // other requesters.
            Container.BindInterfacesAndSelfTo<AdventureBacteriaSystemChangeSet>()
                .AsSingle().WhenInjectedInto<IBacteriaSystem>();
            
            // The manifest is loaded from the data path and adds its own adventure bindings to
            // this container.
            _dataLoader.Load<IBacteriaManifest>("Bacterias/BacteriaManifest").InstallAdventure(Container);

            BacteriaSystemInstaller.Install(Container);
        }
    }
}
