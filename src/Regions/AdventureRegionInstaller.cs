/*
 * Registers the adventure region system in the Zenject container. It binds one region manager
 * settings instance, plus single instances of the manager, pathfinder, map cache, data filler,
 * neighbour lookup and updater, each bound to its interfaces and to itself.
 */
using Zenject;

namespace SongsOfConquest.Regions
{
	public class AdventureRegionInstaller : Installer<AdventureRegionInstaller>
	{
		public override void InstallBindings()
		{
			var settings = new RegionManager<AdventureRegionData>.Settings
			{
				BaseRegionTileSize = 16,
				RegionTileSize = 32,
				RegionMaxSize = 256,
				RegionMaxSizeToMerge = 16,
				CanIgnoreMergeRestrictions = true,
				IgnoreMergeRestrictionsMaxSize = 9,
				IgnoreMergeRestrictionsMaxNeighbours = 2
			};

			Container.Bind<RegionManager<AdventureRegionData>.Settings>().FromInstance(settings).AsSingle();
			
			Container.BindInterfacesAndSelfTo<RegionManager<AdventureRegionData>>().AsSingle();
			Container.BindInterfacesAndSelfTo<RegionPathfinder<AdventureRegionData>>().AsSingle();
			Container.BindInterfacesAndSelfTo<AdventureRegionMapCache>().AsSingle();
			Container.BindInterfacesAndSelfTo<AdventureRegionDataFiller>().AsSingle();
			Container.BindInterfacesAndSelfTo<AdventureRegionNeighborLookup>().AsSingle();
			// NonLazy creates the updater when the container is built instead of on first request.
			Container.BindInterfacesAndSelfTo<AdventureRegionUpdater>().AsSingle().NonLazy();
		}
	}
}
