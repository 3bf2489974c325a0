using System.Collections.Generic;

namespace SongsOfConquest.Common.Adventure
{
	/// <summary>
	/// Conversion table that is used for read only access - thread save
	/// </summary>
	public interface IConvertTownTable
	{
        /// <summary>
        /// Converts any build building/site to another (same size, different class type, faction index
        /// </summary>
        /// <returns>converted building</returns>
        AdventureMapEntities Convert(AdventureMapEntities currentEntityType, int newFactionIndex);

        /// <summary>
        /// Returns the faction building that is utmost closely related to the given AdventureMapEntities entity
        /// </summary>
        /// <param name="factionIndex">the faction you want to build the building for</param>
        /// <param name="buildingType">the type of building to build</param>
        /// <returns>building found to be associated. For example  if the originalType is "SmallTower" and the newFaction is 1, then the output would be "SmallTower_F01"</returns>
        AdventureMapEntities GetBuilding(int factionIndex, ConvertTownBuildingType buildingType);

        /// <summary>
        /// Return the building type to which a concrete entityType belongs to
        /// </summary>
        /// <returns>the building type to which an entityType belongs to</returns>
        ConvertTownBuildingType GetBuildingType(AdventureMapEntities entityType);

        /// <summary>
        /// Returns the associated faction to an entity (fastest way) or -1 if no faction is associated
        /// E.g. "Bridge_RuinsEntrance" -> -1, "Arrow_F02" -> 2
        /// </summary>
        /// <returns>faction index or -1 if n/a</returns>
        int GetFactionIndex(AdventureMapEntities entityType);

        /// <summary>
        /// Ordered by priority array of tuples with faction index and associated building
        /// </summary>
        /// <returns>a new List (each call new). Do not cache unless explicitly stated to not being able to communicate with game code. </returns>
        List<(int factionIndex, AdventureMapEntities entity)> GetPossibleEntities(ConvertTownBuildingType buildingType);

        /// <summary>
        /// Returns all the LargeResearch entities of a faction
        /// </summary>
        IEnumerable<AdventureMapEntities> GetLargeResearchBuildings(int factionIndex);
	}
}
