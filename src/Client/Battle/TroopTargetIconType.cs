/*
 * Lists target icons: three ranged strengths, melee, spell, reload and None.
 */
namespace SongsOfConquest.Client.Battle
{
	public enum TroopTargetIconType
	{
		/// <summary>
		/// None is not first, so the default value zero is RangedHalf rather than None.
		/// </summary>
		RangedHalf,
		RangedNormal,
		RangedDouble,
		Melee,
		Spell,
		None,
		Reload
	}
}
