/*
 * Binds the adventure-map region services as single instances that share one settings object with
 * a region tile size of 16. Each service is bound to its interfaces and its own type.
 * AdventureRegionUpdater is NonLazy, so it is created when the container starts, even if nothing
 * requests it.
 */
using Zenject;

namespace SongsOfConquest.Regions
{
  public class CommonAdventureRegionInstaller : Installer<CommonAdventureRegionInstaller>
  {
    public override void InstallBindings()
    {
      var regionManagerSettings = new RegionManager<AdventureRegionData>.Settings
      {
        RegionTileSize = 16
      };

      Container.Bind<RegionManager<AdventureRegionData>.Settings>().FromInstance(regionManagerSettings).AsSingle();
      Container.BindInterfacesAndSelfTo<RegionManager<AdventureRegionData>>().AsSingle();
      Container.BindInterfacesAndSelfTo<RegionPathfinder<AdventureRegionData>>().AsSingle();
      Container.BindInterfacesAndSelfTo<AdventureRegionMapCache>().AsSingle();
      Container.BindInterfacesAndSelfTo<AdventureRegionDataFiller>().AsSingle();
      Container.BindInterfacesAndSelfTo<AdventureRegionNeighborLookup>().AsSingle();
      Container.BindInterfacesAndSelfTo<AdventureRegionUpdater>().AsSingle().NonLazy();
    }   
  }
}
