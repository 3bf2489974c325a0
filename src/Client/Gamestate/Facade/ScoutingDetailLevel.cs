namespace SongsOfConquest.Client.Gamestate.Facade
{
	/// <summary>
	/// Ordered from least to most detail; comparisons by value rely on this order.
	/// </summary>
	public enum ScoutingDetailLevel
	{
		VeryFar,
		Far,
		Close,
		Complete
	}
}
