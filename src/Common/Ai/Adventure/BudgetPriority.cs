using UnityEngine;

namespace SongsOfConquest.Common.Ai.Adventure
{
	/// <summary>
	/// Entries to define relative priorities of each recruitment case against another
	/// </summary>
	public static class BudgetPriority
	{
		/// <summary>
		/// Higher values win; commander recruitment at 27 sits just above BuildingRarely and below
		/// BuildingSometimes.
		/// </summary>
		public const uint BuildingAlmostNever					=  5; // Not at all. It is discarded almost always in favor of other more important actions
		public const uint BuildingRarely						= 25; // Only defending/siege towers are preffered. Other more important actions (buildings or army) can cancel this option
		public const uint CommanderRecruitment					= 27; // If nothing else is planned, consider it
		public const uint BuildingSometimes						= 50; // If nothing else is more important, it can occur
		public const uint SpontaneousArmyRecruitment			= 60; // Slightly more important than building. Build sites will be taking over when possible
		public const uint ArmyRecruitment						= 70; // If we have room available
		public const uint BuildingOften							= 75; // Only drop it if army is more important, otherwise it is very often
		public const uint BuildingVeryOften						= 85; // Only drop it if army is more important, otherwise it is very often
		public const uint BuildingAlways						= 95; // Only wielders like the commander should remove it, otherwise it goes for it
		public const uint MainWielderSpontaneousArmyRecruitment = 97; // For army recruitments of the wielder
		public const uint MainWielderArmyRecruitment			=100; // For army recruitments of the wielder
		/// <summary>
		/// At 110 this is the only value above the 100 of the wielder's own recruitment, so
		/// replacing a lost commander beats everything.
		/// </summary>
		public const uint AllCommandersDeadCommanderRecruitment	=110; // Most important of all cases
	}
}
