/*
 * Binds the battle region system into a Zenject container. It binds one shared settings instance
 * for RegionManager<BattleRegionData>. It also binds the manager, the battle map cache, the data
 * filler, the neighbour lookup and the updater as singletons under their interfaces and their own
 * types.
 */
using Zenject;

namespace SongsOfConquest.Regions {
  public class CommonBattleRegionInstaller : Installer<CommonBattleRegionInstaller> {
    public override void InstallBindings() {
      Container.Bind<RegionManager<BattleRegionData>.Settings>().FromInstance(
        new RegionManager<BattleRegionData>.Settings {
                                                       BaseRegionTileSize             = 16,
                                                       RegionTileSize                 = 32,
                                                       RegionMaxSize                  = 256,
                                                       RegionMaxSizeToMerge           = 16,
                                                       CanIgnoreMergeRestrictions     = true,
                                                       IgnoreMergeRestrictionsMaxSize = 9,
                                                       IgnoreMergeRestrictionsMaxNeighbours = 2
                                                     }
      ).AsSingle();

      Container.BindInterfacesAndSelfTo<RegionManager<BattleRegionData>>().AsSingle();
      Container.BindInterfacesAndSelfTo<BattleRegionMapCache>().AsSingle();
      Container.BindInterfacesAndSelfTo<BattleRegionDataFiller>().AsSingle();
      Container.BindInterfacesAndSelfTo<BattleRegionNeighborLookup>().AsSingle();

      // NonLazy creates the updater when the container starts, so its Initialize subscribes to
      // battle events even though nothing injects it.
      Container.BindInterfacesAndSelfTo<BattleRegionUpdater>().AsSingle().NonLazy();
    }
  }
}
