/*
 * Five editor-set flags that restrict what can be done with a town. Generic getter and setter
 * methods map each TownRestrictions value to its own field.
 */
using System;

namespace SongsOfConquest.Common.Entities.Adventure
{
    [Serializable]
    public class TownRestrictionsOverridableData : IMapEntityComponentOverridableData, ITownRestrictions
    {
        [LevelEditor("DataTypes/TownRestrictions/RestrictTownLevelUp")] 
        public bool RestrictTownLevelUp ;
        [LevelEditor("DataTypes/TownRestrictions/RestrictBuildingLevelUp")] 
        public bool RestrictBuildingLevelUp;
        [LevelEditor("DataTypes/TownRestrictions/RestrictSellingBuildings")] 
        public bool RestrictSellingBuildings ;
        [LevelEditor("DataTypes/TownRestrictions/RestrictBuildingBuildings")] 
        public bool RestrictBuildingBuildings ;
        [LevelEditor("DataTypes/TownRestrictions/RestrictBuildingWalls")] 
        public bool RestrictBuildingWalls;
        
        /// <summary>
        /// Reads the flag that matches the enum value. For example, RestrictBuildingWalls returns
        /// the RestrictBuildingWalls field.
        /// </summary>
        public bool GetRestriction(TownRestrictions restriction)
        {
            // Any enum value not listed here throws ArgumentOutOfRangeException instead of
            // returning false.
            return restriction switch
            {
                TownRestrictions.RestrictTownLevelUp => RestrictTownLevelUp,
                TownRestrictions.RestrictBuildingLevelUp => RestrictBuildingLevelUp,
                TownRestrictions.RestrictSellingBuildings => RestrictSellingBuildings,
                TownRestrictions.RestrictBuildingBuildings => RestrictBuildingBuildings,
                TownRestrictions.RestrictBuildingWalls => RestrictBuildingWalls,
                _ => throw new ArgumentOutOfRangeException(nameof(restriction), restriction, null)
            };
        }

        /// <summary>
        /// Writes the one field that matches the enum value and leaves the other four unchanged.
        /// </summary>
        public void SetRestriction(TownRestrictions restriction, bool value)
        {
            switch (restriction)
            {
                case TownRestrictions.RestrictTownLevelUp:
                    RestrictTownLevelUp = value;
                    break;
                case TownRestrictions.RestrictBuildingLevelUp:
                    RestrictBuildingLevelUp = value;
                    break;
                case TownRestrictions.RestrictSellingBuildings:
                    RestrictSellingBuildings = value;
                    break;
                case TownRestrictions.RestrictBuildingBuildings:
                    RestrictBuildingBuildings = value;
                    break;
                case TownRestrictions.RestrictBuildingWalls:
                    RestrictBuildingWalls = value;
                    break;
                // An unlisted enum value throws before any field is written.
                default:
                    throw new ArgumentOutOfRangeException(nameof(restriction), restriction, null);
            }
        }
    }
}
