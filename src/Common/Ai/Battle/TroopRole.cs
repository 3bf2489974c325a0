using UnityEngine;

namespace SongsOfConquest.Common.Ai.Battle
{
	public enum TroopRole : int
	{
		/// <summary>
		/// Default is zero, so a troop without an assigned role uses it.
		/// </summary>
		Default			= 0,
		StaticShooter	= 1,
		MobileShooter	= 2,
		Supporter		= 3,
		Striker			= 4,
		Protector       = 5,
		Charger         = 6,
		/// <summary>
		/// The roles below are the finer roles the long-term battle plans give; Invalid marks a
		/// troop whose role could not be worked out.
		/// </summary>
		Invalid         = -1,
		Archer          = 7,
		ArrowFodder     = 8,
		Assault         = 9,
		Guard           = 10,
		Harass          = 11,
		Protect         = 12,
		Reserve         = 13,
		Skirmish        = 14,
		Support         = 15,
		SupportDefensive = 16,
		SupportRanged   = 17,
		SupportStriker  = 18,
		Tank            = 19,
		ThreatenRanged  = 20,
		ThreatenStriker = 21
	}
}
