using System;
using SongsOfConquest.Common.Entities.Adventure;

namespace SongsOfConquest.Common.Adventure
{
	/// <summary>
	/// All available build Buildings and sites that cab be converted into one another
	/// If a BuildingType does not exist in a race only that part will be missing, not the whole building
	/// </summary>
	[Serializable]
	public enum ConvertTownBuildingType : int
	{
		/// <summary>
		/// Town is the zero value, so an unset or default field of this type reads as Town; it
		/// carries no build site size.
		/// </summary>
		Town = 0,

		[BuildSiteSizeAttribute(BuildSiteSize.Small)]
		SmallGoldGenerator1 = 1,

		[BuildSiteSizeAttribute(BuildSiteSize.Small)]
		SmallWoodGenerator1     = 2,

		[BuildSiteSizeAttribute(BuildSiteSize.Small)]
		SmallStoneGenerator1    = 3,

		[BuildSiteSizeAttribute(BuildSiteSize.Small)]
		SmallTower1             = 4,

		[BuildSiteSizeAttribute(BuildSiteSize.Small)]
		SmallRecruitment1       = 5,

		[BuildSiteSizeAttribute(BuildSiteSize.Small)]
		SmallRecruitment2       = 6,

		[BuildSiteSizeAttribute(BuildSiteSize.Medium)]
		MediumRecruitment1      = 7,

		[BuildSiteSizeAttribute(BuildSiteSize.Medium)]
		MediumRecruitment2      = 8,

		[BuildSiteSizeAttribute(BuildSiteSize.Medium)]
		MediumRecruitment3      = 9,

		/// <summary>
		/// Large sites are the only size holding research; the table returns these per faction
		/// through GetLargeResearchBuildings.
		/// </summary>
		[BuildSiteSizeAttribute(BuildSiteSize.Large)]
		LargeRecruitment1       = 10,

		[BuildSiteSizeAttribute(BuildSiteSize.Large)]
		LargeResearch1          = 11,

		[BuildSiteSizeAttribute(BuildSiteSize.Large)]
		LargeResearch2          = 12,

		[BuildSiteSizeAttribute(BuildSiteSize.Small)]
		SmallSpecialBuilding1   = 13,

		[BuildSiteSizeAttribute(BuildSiteSize.Medium)]
		MediumMarketPlace1      = 14,


		// for when a regular town is NOT the faction main town
		SmallSettlement         = 15,
		/// <summary>
		/// Settlements, wall entries and generic build sites carry no size attribute, so any lookup
		/// by size never matches them.
		/// </summary>
		LargeSettlement         = 16,

		// at each entrance in reagular towns there are conversion buildings to build defense or a portal (if any)
		TownWallGate            = 17,
		TownWallGarrison        = 18,
		TownPortal              = 19,

		// generic BuildSites (large campsite, small campsite, treasure small town)
		SmallBuildSite          = 20,
		MediumBuildSite         = 21,
		LargeBuildSite          = 22,
	}
}
