namespace SongsOfConquest.Common.Ai
{
	public enum AiMode
	{
		/// <summary>
		/// Values step by ten; AutoBattle is thirty, leaving twenty unused.
		/// </summary>
		Off = 0,
		On = 10,
		/// <summary>
		/// The AI plays the team but leaves its commanders' moods alone.
		/// </summary>
		Passive = 20,
		AutoBattle = 30,
		ImprovedAi = On,
		None = Off,
		Human = Off,
		OFF = Off,
	}
}
