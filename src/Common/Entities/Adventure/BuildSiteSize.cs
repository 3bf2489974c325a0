/*
 * Extension helpers for BuildSiteSize. One decides whether a building of one size fits a site of
 * another size. The other maps a site size to the faction's blueprint id through the convert-town
 * table. A PropertyAttribute carries a fixed size value.
 */
using System;
using SongsOfConquest.Common.Adventure;
using UnityEngine;

namespace SongsOfConquest.Common.Entities.Adventure
{
    public static class BuildSiteSizeExtensions
    {
        /// <summary>
        /// Returns false only when the building is larger than the site: Large on Medium or Small,
        /// or Medium on Small. Every other pair passes, so a Small building fits any site and a
        /// Large site takes any building.
        /// </summary>
        public static bool CanBuildOnSite(this BuildSiteSize siteSize, BuildSiteSize buildingSize)
        {
            if (buildingSize == BuildSiteSize.Large && (siteSize == BuildSiteSize.Medium || siteSize == BuildSiteSize.Small) ||
                buildingSize == BuildSiteSize.Medium && siteSize == BuildSiteSize.Small)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// The blueprint id of the empty build site of this size for the faction: the faction's
        /// own variant of the small, medium or large site. Other sizes have no build site.
        /// </summary>
        public static ushort GetBuildSiteIdFromSize(this BuildSiteSize siteSize, FactionTypes faction, IConvertTownTable convertTownTable)
        {
            AdventureMapEntities buildSite;
            switch (siteSize)
            {
                case BuildSiteSize.Small:
                    buildSite = AdventureMapEntities.BuildSiteSmall;
                    break;
                case BuildSiteSize.Medium:
                    buildSite = AdventureMapEntities.BuildSiteMedium;
                    break;
                case BuildSiteSize.Large:
                    buildSite = AdventureMapEntities.BuildSiteLarge;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(siteSize), siteSize, "Only small, medium and large build sites exist.");
            }

            return (ushort)convertTownTable.Convert(buildSite, faction.GetFactionIndex());
        }
    }

    /// <summary>
    /// Derives from Unity's PropertyAttribute. The size is fixed when the attribute is applied and
    /// is read back through the size field.
    /// </summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = true)]
    public class BuildSiteSizeAttribute : PropertyAttribute
    {
        public readonly BuildSiteSize size;

        public BuildSiteSizeAttribute(BuildSiteSize size)
        {
            this.size = size;
        }
    }
}
