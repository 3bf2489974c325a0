namespace SongsOfConquest.Common.Entities
{
    using System;
    using SongsOfConquest.Common.Adventure;
    using SongsOfConquest.Common.Entities.Adventure;

    /// <summary>
    /// Utility functions for map entities
    /// </summary>
    public static class MapEntityUtilities
    {
        /// <summary>
        /// Get the correct blueprint ID based on the desired BuildSite size and faction. 
        /// </summary>
        /// <param name="size">The BuildSite's size.</param>
        /// <param name="faction">The faction of the BuildSite.</param>
        /// <param name="convertTownTable">The ConvertTown table.</param>
        /// <returns>mapBlueprintId</returns>
        public static ushort GetBuildSiteIdFromSize(BuildSiteSize size, FactionTypes faction, IConvertTownTable convertTownTable)
        {
            // Each size maps to a building type in the faction's convert-town row. The returned id
            // is narrowed to ushort, so table values above 65535 would wrap.
            switch (size)
            {
                case BuildSiteSize.Small:
                {
                    return (ushort)convertTownTable.GetBuilding(faction.GetFactionIndex(), ConvertTownBuildingType.SmallBuildSite);
                }

                case BuildSiteSize.Medium:
                {
                    return (ushort)convertTownTable.GetBuilding(faction.GetFactionIndex(), ConvertTownBuildingType.MediumBuildSite);
                }

                case BuildSiteSize.Large:
                {
                    return (ushort)convertTownTable.GetBuilding(faction.GetFactionIndex(), ConvertTownBuildingType.LargeBuildSite);
                }

                default:
                    // Any size without a case throws here instead of returning a default id.
                    throw new NotImplementedException($"{faction} is missing implementation for {size}");
            }
        }
    }
}
