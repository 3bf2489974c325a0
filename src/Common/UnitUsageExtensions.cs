/*
 * Classifies unit usages: Normal and Summoned count as hostile, and only Normal can be purchased.
 */
using SongsOfConquest.Common.Gamestate.Unit;

namespace SongsOfConquest.Common
{
	public static class UnitUsageExtensions
	{
		public static bool IsHostile(this UnitUsage usage) => usage == UnitUsage.Normal || usage == UnitUsage.Summoned;
		
		public static bool IsPurchasable(this UnitUsage usage) => usage == UnitUsage.Normal;
	}
}
