namespace SongsOfConquest.Common.Map
{
	/// <summary>
	/// Trigger has the explicit value 99, keeping it apart from the numbered conditions.
	/// </summary>
	public enum AdventureWinCondition
	{
		/// <summary>
		/// Winner is the last remaining team still undergoing adventure gameplay
		/// </summary>
		LastTeamStanding,
		/// <summary>
		/// Winner determined by "beacon" mechanic, where on specific round a team
		/// has "beacons" must either "consume" more beacons in their inventory or have
		/// more beacons in their inventory than all the remaining teams
		/// </summary>
		Beacons,
		/// <summary>
		/// Winner determined by whoever owns/interacts with an entity first
		/// that was master designed to be a win entity
		/// </summary>
		FindTheEntity,
		/// <summary>
		/// Winner determined by an event broadcasted from the map
		/// </summary>
		Trigger = 99,
	}
}
