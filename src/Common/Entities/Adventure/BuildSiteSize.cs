using System;
using UnityEngine;

namespace SongsOfConquest.Common.Entities.Adventure
{
    public static class BuildSiteSizeExtensions
    {
        public static bool CanBuildOnSite(this BuildSiteSize siteSize, BuildSiteSize buildingSize)
        {
            if (buildingSize == BuildSiteSize.Large && (siteSize == BuildSiteSize.Medium || siteSize == BuildSiteSize.Small) ||
                buildingSize == BuildSiteSize.Medium && siteSize == BuildSiteSize.Small)
            {
                return false;
            }
            return true;
        }
    }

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
