namespace SongsOfConquest.Common.Ai
{
	public enum AiMode
	{
		/// <summary>
		/// Values step by ten; AutoBattle is thirty, leaving twenty unused.
		/// </summary>
		Off = 0,
		On = 10,
		AutoBattle = 30,
	}
}
