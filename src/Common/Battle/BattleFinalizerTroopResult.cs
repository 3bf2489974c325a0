namespace SongsOfConquest.Common.Battle
{
	/// <summary>
	/// This data object is used when we finalize battles.
	/// It records how many units of that troop were lost.
	/// </summary>
	public struct BattleFinalizerTroopResult
	{
		public int id;
		public int teamId;

		public int originalSize;
		public int newSize;

		/// <summary>
		/// Example: originalSize 10 and newSize 7 gives a killCount of 3.
		/// </summary>
		public int killCount => originalSize - newSize;
	}
}
