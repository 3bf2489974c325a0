namespace SongsOfConquest.Common.Ai
{
	public enum AiCommanderMood
	{
		/// <summary>
		/// Gather is zero and so the default mood.
		/// </summary>
		Gather = 0,
		Offend = 1,
		Defend = 2,
		Recruit = 3,
	}
}
