/*
 * Build plans for towns and settlements, numbered 0 to 6; Normal is an alias of Town.
 */
namespace SongsOfConquest.Common.Ai.Adventure.Builder
{
	public enum BuildPlan : int
	{
		MainTown			= 0,
		Town				= 1,
		MainLargeSettlement	= 2,
		LargeSettlement		= 3,
		MainSmallSettlement	= 4,
		SmallSettlement		= 5,
		AuxiliarySmallSettlement = 6,
		Normal = Town,
	}
}
