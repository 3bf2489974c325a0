/*
 * Groups a town's free build sites and its existing buildings by size, and also builds combined
 * lists of each so callers can count or scan every site or building at once. The town upgrade
 * option counts BuildSites, and the tower option scans SmallBuildings and Buildings.
 */
using System.Collections.Generic;
using SongsOfConquest.Common.Entities;

namespace SongsOfConquest.Common.Ai.Adventure.Options
{
    public class TownBuildingContext
    {
        public List<IMapEntity> BuildSites { get; }
        public List<IMapEntity> SmallBuildSites { get; }
        public List<IMapEntity> MediumBuildSites { get; }
        public List<IMapEntity> LargeBuildSites { get; }
        public List<IMapEntity> Buildings { get; }
        public List<IMapEntity> SmallBuildings { get; }
        public List<IMapEntity> MediumBuildings { get; }
        public List<IMapEntity> LargeBuildings { get; }

        public TownBuildingContext(List<IMapEntity> smallBuildSites, List<IMapEntity> mediumBuildSites, List<IMapEntity> largeBuildSites, List<IMapEntity> smallBuildings, List<IMapEntity>mediumBuildings, List<IMapEntity> largeBuildings)
        {
            SmallBuildSites = smallBuildSites;
            MediumBuildSites = mediumBuildSites;
            LargeBuildSites = largeBuildSites;
            // The combined lists are new lists filled once, in small, medium, large order. Later
            // changes to the per-size lists do not show up in them.
            BuildSites = new List<IMapEntity>();
            BuildSites.AddRange(smallBuildSites);
            BuildSites.AddRange(mediumBuildSites);
            BuildSites.AddRange(largeBuildSites);
            
            SmallBuildings = smallBuildings;
            MediumBuildings = mediumBuildings;
            LargeBuildings = largeBuildings;
            Buildings = new List<IMapEntity>();
            Buildings.AddRange(smallBuildings);
            Buildings.AddRange(mediumBuildings);
            Buildings.AddRange(largeBuildings);
        }
    }
}
