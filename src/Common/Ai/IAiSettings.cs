namespace SongsOfConquest.Common.Ai
{
	public interface IAiSettings
	{
		/// <summary>
		/// Processing settings can be replaced at runtime through the setter.
		/// </summary>
		ProcessingSettings Processing { get; set; }

		/// <summary>
		/// Tuning of the adventure AI: commander moods and army recruitment.
		/// </summary>
		Adventure.AdventureAiSettings Adventure { get; set; }
	}
}
