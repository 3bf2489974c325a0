/*
 * Registers the bacteria services in Zenject: a node pool pre-filled with 12 nodes, an eagerly
 * created singleton BacteriaSystem, and a singleton BacteriaManager.
 */
using Zenject;

namespace SongsOfConquest.Server.Bacterias
{
    public class BacteriaSystemInstaller : Installer<BacteriaSystemInstaller>
    {
        public override void InstallBindings()
        {
            Container.BindMemoryPool<BacteriaSystemNode, BacteriaSystemNode.Pool>().WithInitialSize(12);
            Container.BindInterfacesAndSelfTo<BacteriaSystem>().AsSingle().NonLazy();
            Container.BindInterfacesAndSelfTo<BacteriaManager>().AsSingle();
        }
    }
}
