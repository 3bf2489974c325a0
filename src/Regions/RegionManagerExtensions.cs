/*
 * Finds the region that lists a commander or map entity, optionally limited to a room id, where -1
 * means any room. Each lookup first tries the region at the position, then scans all regions,
 * ranking candidates with IsRegionBetterThanSelected.
 */
using System.Linq;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Gamestate;

namespace SongsOfConquest.Regions
{
	public static class RegionManagerExtensions
	{
		public static IRegion<AdventureRegionData> GetRegion(this IRegionManager<AdventureRegionData> regionManager,
			ICommanderState commander, int desiredRoomId, ICommonAdventureFacade adventureFacade)
		{
			// A commander stored in a building is found through the building entity's region
			// rather than through its own position.
			if (commander.IsStoredInBuilding())
			{
				var buildingEntity = adventureFacade.MapEntities.Get(commander.StoredBuildingId);

				return regionManager.GetRegion(buildingEntity, desiredRoomId);
			}
			
			var region = regionManager.Data.GetRegion(commander.Position);
			if (region != null)
			{
				if (region.Data.Commanders.ContainsKey(commander.Id))
				{
					// The region at the position is returned directly only if it lists the
					// commander and, unless desiredRoomId is -1, lies in that room.
					if ( desiredRoomId == -1 || region.Room.Id == desiredRoomId)
					{
						return region;
					}
				}
			}

			IRegion<AdventureRegionData> selectedRegion = null;
			IRegion<AdventureRegionData> returnRegion = null;

			//Let's search instead
			foreach (var r in regionManager.Data.All)
			{
				if (r.Value.Data.Commanders.ContainsKey(commander.Id))
				{
					if (selectedRegion == null)
					{
						selectedRegion = r.Value;
					}

					// The first listed region that passes the room filter is taken because
					// returnRegion is still null; later regions must beat it.
					if (IsRegionBetterThanSelected(r.Value, returnRegion, desiredRoomId))
					{
						returnRegion = r.Value;
					}
				}
			}

			// If no listed region passes the room filter, the first listed region in enumeration
			// order is returned from any room, and null is returned if no region lists the
			// commander.
			return returnRegion ?? selectedRegion;
		}

		public static IRegion<AdventureRegionData> GetRegion(this IRegionManager<AdventureRegionData> regionManager,
			IMapEntity entity, int desiredRoomId)
		{
			var region = regionManager.Data.GetRegion(entity.Position);
			if (region != null)
			{
				if (region.Data.Entities.ContainsKey(entity.Id))
				{
					if ( desiredRoomId == -1 || region.Room.Id == desiredRoomId)
					{
						return region;
					}
				}
			}

			IRegion<AdventureRegionData> selectedRegion = null;
			IRegion<AdventureRegionData> returnRegion = null;

			//Let's search instead
			foreach (var r in regionManager.Data.All)
			{
				if (r.Value.Data.Entities.ContainsKey(entity.Id))
				{
					if (selectedRegion == null)
					{
						selectedRegion = r.Value;
					}

					if (IsRegionBetterThanSelected(r.Value, returnRegion, desiredRoomId))
					{
						returnRegion = r.Value;
					}
				}
			}

			return returnRegion ?? selectedRegion;
		}

		private static bool IsRegionBetterThanSelected(IRegion<AdventureRegionData> region,
			IRegion<AdventureRegionData> selected, int desiredRoomId)
		{
			if ( desiredRoomId != -1 && region.Room.Id != desiredRoomId)
			{
				return false;
			}

			// Against a current selection, a candidate wins only if both counts are strictly
			// larger: against 3 room regions and 2 edge neighbours, a candidate with 4 and 3 wins,
			// but one with 4 and 2 loses.
			if (selected != null)
			{
				//More regions usually means this is a better place to find a commander.
				if (region.Room.NumberOfRegions <= selected.Room.NumberOfRegions)
				{
					return false;
				}

				// Reading EdgeNeighbours can rebuild a dirty region's neighbour cache.
				if (region.EdgeNeighbours.Count() <= selected.EdgeNeighbours.Count())
				{
					return false;
				}
			}

			return true;
		}
	}
}
