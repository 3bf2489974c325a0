namespace SongsOfConquest.Client.Gamestate.Facade
{
	/// <summary>
	/// Ordered from least to most detail; comparisons by value rely on this order.
	/// </summary>
	public enum ScoutingDetailLevel
	{
		/// <summary>
		/// No scouting detail at all; below every real level.
		/// </summary>
		None = -1,
		VeryFar,
		Far,
		Close,
		Complete
	}
}
