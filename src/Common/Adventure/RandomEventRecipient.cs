/*
 * Chooses who receives a random event's outcome: the whole team, or one commander picked by a
 * least/most, lowest/highest, specific or closest-to measure of army value, level, experience,
 * artifacts or troops. Value 1 is not assigned, so the stored integers go from 0 to 2.
 */
namespace SongsOfConquest.Common.Adventure
{
	public enum RandomEventRecipient : int
	{
		Team                                 = 0,
		CommanderWithLeastArmyValue          = 2,
		CommanderWithMostArmyValue           = 3,
		CommanderWithLowestLevel             = 4,
		CommanderWithHighestLevel            = 5,
		CommanderWithLowestExperienceAmount  = 6,
		CommanderWithHighestExperienceAmount = 7,
		CommanderWithMostOwnedArtifacts      = 8,
		CommanderWithLeastOwnedArtifacts     = 9,
		CommanderWithMostEquippedArtifacts   = 10,
		CommanderWithLeastEquippedArtifacts  = 11,
		CommanderWithSpecificOwnedArtifact   = 12,
		CommanderWithSpecificEquippedArtifact= 13,
		CommanderWithSpecificTroop           = 14,
		CommanderWithSpecificTroopOfAtLeastSize=15,
		CommanderClosestToTotalTroopSize     = 16,
		CommanderClosestToLevel              = 17,
		CommanderClosestToArmyValue          = 18,
		CommanderClosestToExperience         = 19,
	}
}
