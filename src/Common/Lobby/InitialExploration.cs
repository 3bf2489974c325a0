namespace SongsOfConquest.Common.Lobby
{
	/// <summary>
	/// Values are spaced so Complete (9) sits apart from the ratio steps.
	/// </summary>
	public enum InitialExploration
	{
		/// <summary>
		/// team's view radius
		/// </summary>
		Standard = 0,
		/// <summary>
		/// 2x view
		/// </summary>
		Double = 1,
		/// <summary>
		/// max
		/// </summary>
		Complete = 9,
	}
}
