/*
 * Options for adding commander experience: Default sets no bits, and DontAwardSkillPoints occupies
 * bit zero.
 */
namespace SongsOfConquest.Common.Adventure
{
	public enum AddCommanderXPType
	{
		Default = 0,
		DontAwardSkillPoints = 1 << 0,
	}
}
