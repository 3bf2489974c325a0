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
		Charger         = 6
	}
}
