namespace SongsOfConquest.Common
{
	/// <summary>
	/// Strict or adaptive simultaneous turn handling.
	/// </summary>
	public enum TurnStyle
	{
		Strict,
		AdaptiveSimultaneous,
	}
}
