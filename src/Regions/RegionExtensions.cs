using System.Linq;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Regions;

namespace SongsOfConquest.Regions
{
  public static class RegionExtensions
  {
    /// <summary>
    /// Checks only region1's neighbour list, by Id, so the result depends on which region is passed
    /// first; the battle overload below works the same way.
    /// </summary>
    public static bool IsNeighbour(this IRegion<AdventureRegionData> region1, IRegion<AdventureRegionData> region2) =>
      region1.Neighbours.Any((n => n.Id == region2.Id));

    public static bool IsNeighbour(this IRegion<BattleRegionData> region1, IRegion<BattleRegionData> region2) =>
      region1.Neighbours.Any((n => n.Id == region2.Id));

    public static bool IsDoor(this IRegionManager<AdventureRegionData> regionManager, ICommanderState commander)
    {
      // The door is built as hostile from the commander and looked up in the adventure region
      // data.
      var regions = regionManager.Data.GetFromDoor(Door.FromHostile(commander));
      // A null and an empty result both mean the commander is not at a door.
      return regions != null && regions.Any();
    }
  }
}
